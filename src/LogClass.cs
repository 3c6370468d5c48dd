using System;
using System.Globalization;
using System.IO;

namespace RalriNia.GatewayAgent.Utils
{
    /// <summary>
    /// Art eines Logeintrags
    /// </summary>
    public enum LogEventType
    {
        Inf,
        Aud,
        Err
    }

    /// <summary>
    /// Event ids of the gateway agent's own messages
    /// </summary>
    public enum GAMessageCode
    {
        EXPECTED_EXCEPTION_ON_ERROR = 2000,
        ADDRESS_OF_GATEWAY_CANNOT_BE_CONTACTED = 2001,
        GENERAL_ERROR = 2002,
        XML_PARSING_ERROR = 2003
    }

    /// <summary>
    /// The two logs of the gateway agent: the general one and the one for the packets sent and received.
    /// </summary>
    public static class LogClass
    {
        public static readonly LogFile GeneralLog = new LogFile("GatewayAgent.log");
        public static readonly LogFile PacketLog = new LogFile("GatewayAgentPackets.log");
    }

    /// <summary>
    /// Appends timestamped lines to one file in the program's folder, safe across threads.
    /// </summary>
    public sealed class LogFile
    {
        private readonly object writeLock = new object();
        private readonly string path;

        internal LogFile(string filename)
        {
            Filename = filename;
            path = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, filename);
        }

        public string Filename { get; private set; }

        public void WriteToLog(string message)
        {
            WriteToLog(message, LogEventType.Inf);
        }

        public void WriteToLog(string message, LogEventType eventType)
        {
            WriteToLog(message, eventType, 0);
        }

        public void WriteToLog(string message, LogEventType eventType, int eventId)
        {
            WriteToLog(message, null, eventType, eventId);
        }

        public void WriteToLog(string message, string details, LogEventType eventType, int eventId)
        {
            string line = string.Format(CultureInfo.InvariantCulture, "{0:yyyy-MM-dd HH:mm:ss.fff} [{1}] {2} {3} {4}{5}",
                DateTime.Now, System.Threading.Thread.CurrentThread.ManagedThreadId, eventType, eventId, message,
                string.IsNullOrEmpty(details) ? string.Empty : " " + details);
            lock (writeLock)
            {
                File.AppendAllText(path, line + Environment.NewLine);
            }
        }

        public void LogException(Exception exception, int eventId)
        {
            LogException(exception, eventId, true);
        }

        /// <param name="unexpected">true for an unexpected exception: its stack trace is written too</param>
        public void LogException(Exception exception, int eventId, bool unexpected)
        {
            WriteToLog(exception.GetType().FullName + ": " + exception.Message, unexpected ? exception.StackTrace : null, LogEventType.Err, eventId);
        }
    }
}
