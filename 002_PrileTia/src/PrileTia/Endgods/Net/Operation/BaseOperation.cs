/*
 * Common base for server operations: a subclass sends its request in Request and reports
 * completion by calling Response. Response queues a DoResponse callback on the ServerManager
 * instead of invoking the caller directly. DoResponse stores the result object in PayLoad, passes
 * the operation itself to Callback, and then disposes the operation, which clears Manager and
 * PayLoad.
 */
using System;

namespace PrileTia.Endgods.Net.Operation
{                                                                                                                                                                                                                                                                                                                                                                       
    public abstract class BaseOperation : IDisposable
    {
        public virtual void Dispose()
        {
            Logger.DebugFormat("Disposing {0}",this);
            Manager = null;
            PayLoad = null;
            if (Callback != null)
            {
                //In case someone forgeet to empty it
                Logger.Debug("Not all even handlers are removed");
                // Dispose throws while Callback is still assigned, and DoResponse disposes right
                // after calling it, so the callback holder has to clear Callback before that
                // point.
                throw new Exception("Not all even handlers are removed");
            }
        }

        protected ServerManager Manager { get; set; }

        public BaseOperation( ServerManager parent)
        {
            Manager = parent;
            PayLoad = null;
        }

       

        public ServerCallback Callback
        {
            get; set;
        }

        public object  PayLoad
        {
            get; set;
        }

        protected void Response(PrileTia.Endgods.Net.Result.ServerResult result, object obj = null)
        {
            Manager.QueueCallback(new ServerCallbackInfo()
            {
               Callback = DoResponse,
               Result = result,
               Params = obj
            });

            
        }

        private void DoResponse(PrileTia.Endgods.Net.Result.ServerResult result, object obj)
        {

            if (Callback != null)
            {
                // Receivers must read the data from PayLoad during the callback, since Dispose
                // sets it to null right after.
                PayLoad = obj;
                Callback(result, this);
            }

            
            Dispose();
        }

        public abstract void Request();

        protected bool ErrorCallback(Net.Web.GenericWebErrorResponse resp)
        {
            Response( PrileTia.Endgods.Net.Result.ServerResult.SERVER_ERROR,null);
            return false;
        }

    }
}
