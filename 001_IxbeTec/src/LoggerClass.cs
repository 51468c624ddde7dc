using System;
using System.Diagnostics;

namespace IxbeTec
{
    public class LoggerClass
    {
        /// <summary>
        /// Writes one error entry through Trace: the message, the entry's guid, the extra info and
        /// the exception.
        /// </summary>
        public static void LogMessage(string message, Exception e, string guid, string info)
        {
            Trace.TraceError("{0} [{1}] {2} {3}", message, guid, info, e);
        }
    }
}
