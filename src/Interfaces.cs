/*
 * Declares a one-method contract for receiving log events.
 */
namespace LANNOLOR.HazardMapping.Engine
{
    public interface ILog
    {
        void Log(object sender, LogEventArgs e);
    }
}
