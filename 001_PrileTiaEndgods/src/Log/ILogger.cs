namespace PrileTia.Endgods.Log
{
    /// <summary>
    /// Logging facade for the shared battle code, so the same classes can log on a server or in
    /// the client without naming a logging library.
    /// </summary>
    public interface ILogger
    {
        void Debug(object message);

        void DebugFormat(string format, params object[] args);

        void Info(object message);

        void Warn(object message);

        void WarnFormat(string format, params object[] args);

        void ErrorFormat(string format, params object[] args);
    }
}
