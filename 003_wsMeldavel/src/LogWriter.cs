/*
 * Writes messages to the Windows event log and drops entries whose type lies above the configured
 * verbosity. The two overloads taking addinEventIds cast the id to int and feed the core
 * WriteEntry; one of them first appends the exception's message, source and stack trace.
 */
using System;
using System.Diagnostics;

namespace wsMeldavel {
    public class LogWriter {

        // Possible DebugLevel Values
        // 0 - Show nothing  
        // 1 - Show Errors  
        // 2 - Show Errors and Warnings  
        // 3 - Show Errors and Warnings and Info 

        private int DebugLevel = (int) 9;

        /// <summary>
        /// Only a non-negative debuglevel is stored; a negative one leaves the field at 9, which
        /// lets every entry type through.
        /// </summary>
        public LogWriter(int debuglevel = 1) {
            // Default Value
            if (debuglevel >= 0) {
                DebugLevel = debuglevel;
            }
        }

        public int Level {
            get { return DebugLevel; }
            set { DebugLevel = value; }
        }

        /// <summary>
        /// Information needs level 3, Warning 2 and Error 1; other types, such as the audit types,
        /// are never filtered. At level 2 a Warning is written and an Information entry is dropped.
        /// </summary>
        public void WriteEntry(string eventSource, string message, EventLogEntryType eventLogEntryType, int eventId) {
            // Write everything
            //   unless limited by DebugLevel Parameter

            if (eventLogEntryType == EventLogEntryType.Information) {
                if (DebugLevel < 3) {
                    return;
                }
            }

            if (eventLogEntryType == EventLogEntryType.Warning) {
                if (DebugLevel < 2) {
                    return;
                }
            }

            if (eventLogEntryType == EventLogEntryType.Error) {
                if (DebugLevel < 1) {
                    return;
                }
            }
            // Creates the source on first use and registers it under a log with the same name as
            // the source.
            if (!EventLog.SourceExists(eventSource)) {
                EventLog.CreateEventSource(eventSource, eventSource);
            }
            EventLog.WriteEntry(eventSource, message, eventLogEntryType, eventId);
        }
        public void WriteEntry(string eventSource, string message, EventLogEntryType eventLogEntryType, addinEventIds eventId) {
            WriteEntry(eventSource, message, eventLogEntryType, (int) eventId);
        }


        public void WriteEntry(string eventSource, string message, Exception ex, EventLogEntryType eventLogEntryType, addinEventIds eventId) {
            WriteEntry(eventSource, message + " Exception = " + ex.Message + " - " + ex.Source + " - Trace: " + ex.StackTrace, eventLogEntryType, (int) eventId);
        }

        public enum addinEventIds {
            GeneralError = 2001,
            KEKError = 2002,
            WSTEPError = 2003
        };
    }
}
