using System;

namespace PrileTia.Endgods.Domain
{
    /// <summary>
    /// One chat line: who sent it, the text and when.
    /// </summary>
    public class ChatLogEntry
    {
        public string Sender { get; set; }
        public string Message { get; set; }
        public DateTime TimeStamp { get; set; }
    }
}
