/*
 * Groups a server callback with the result and parameters to pass to it.
 */
using PrileTia.Endgods.Net.Result;
using System;

namespace PrileTia.Endgods.Net {
    public class ServerCallbackInfo
    {
        public ServerCallback Callback { get; set; }
        public ServerResult Result { get; set; }
        public Object Params { get; set; }
    }
}
