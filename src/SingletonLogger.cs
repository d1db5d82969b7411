/*
 * Process-wide logger that passes each message to every attached ILog observer through a multicast
 * event. Observers run in the order they were attached.
 */
namespace LANNOLOR.HazardMapping.Engine
{
    public sealed class SingletonLogger
    {
        public delegate void LogEventHandler(object sender, LogEventArgs e);
        public event LogEventHandler Log;

        private static readonly SingletonLogger instance = new SingletonLogger();
        private SingletonLogger() { }
        public static SingletonLogger Instance { get { return instance; } }

        public void Attach(ILog observer)
        {
            // Each call adds another handler, so an observer attached twice receives every message
            // twice.
            Log += new LogEventHandler(observer.Log);
        }

        public void Detach(ILog observer)
        {
            // Delegate equality compares target and method, so this fresh delegate removes a
            // handler added for the same observer.
            Log -= new LogEventHandler(observer.Log);
        }

        public void OnLog(LogEventArgs e)
        {
            // With no observer attached, messages are dropped silently.
            if (Log != null)
                Log(this, e);
        }

        public void Error(string message)
        {
            OnLog(new LogEventArgs(LogSevertiy.Error, message));
        }

        public void Warning(string message)
        {
            OnLog(new LogEventArgs(LogSevertiy.Warning, message));
        }

        public void Info(string message)
        {
            OnLog(new LogEventArgs(LogSevertiy.Info, message));
        }
    }
}
