/*
 * Carries a severity and a message from the logger to its observers. One observer echoes only the
 * message to the console; the other keeps every message and rewrites the whole log file on each
 * entry.
 */
using System;
using System.Text;

namespace LANNOLOR.HazardMapping.Engine
{
    public class LogEventArgs : EventArgs
    {
        public LogSevertiy Severity { get; private set; }
        public string Message { get; private set; }

        public LogEventArgs(LogSevertiy severity, string message)
        {
            Severity = severity;
            Message = message;
        }

        /// <summary>
        /// Format "G" yields the enum member's name rather than its number.
        /// </summary>
        public string SeverityString { get { return Severity.ToString("G"); } }
    }

    public class LogToConsole : ILog
    {
        public void Log(object sender, LogEventArgs e)
        {
            Console.WriteLine(e.Message);
        }
    }

    public class LogToFile : ILog
    {
        public string FileName { get; private set; }
        public StringBuilder builder { get; private set; }

        public LogToFile(string fileName)
        {
            FileName = fileName;
            builder = new StringBuilder();
        }

        /// <summary>
        /// Entries pile up in builder for the life of this object, and the StreamWriter overwrites
        /// the file. Each call therefore rewrites the full history: a timestamp line, then the
        /// message line, for every entry.
        /// </summary>
        public void Log(object sender, LogEventArgs e)
        {
            builder.AppendLine(DateTime.Now.ToString());
            builder.AppendLine(e.Message);

            using (var stream = new System.IO.StreamWriter(FileName))
            {
                stream.Write(builder.ToString());
            }
        }
    }
}
