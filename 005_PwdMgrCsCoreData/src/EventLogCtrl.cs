/*
 * Manages a Windows event source tied to a fixed custom log and writes entries to it.
 * CreateEventSource registers the source under that log, or rejects a source already tied to
 * another log. Write then logs text through the managed EventLog class, and DeleteEventSource
 * removes a source only when it belongs to the same log. ReportEvent takes a separate native path
 * through advapi32: it registers a handle, reports an event with a numeric ID and insert strings,
 * then releases the handle. CreateEventSource, DeleteEventSource and Write report failure as false
 * instead of throwing, while ReportEvent has no catch.
 */
using System;
using System.Linq;
using System.Runtime.InteropServices;

namespace PwdMgrCsCore.Data
{
    public class EventLogCtrl
    {
        /// <summary>
        /// Report EVENTLOG IDs
        /// </summary>
        public enum EventId : uint
        {
            MSG_PASSWORDMANAGER_OFFLINE_QR_AUTH_SUCCEEDED = 0x400007D1,
            MSG_PASSWORDMANAGER_OFFLINE_QR_AUTH_FAILED = 0xC00007DB,
        };

        /// <summary>
        /// Report EVENTLOG Type
        /// </summary>
        public enum EventType : ushort
        {
            /// <summary>
            /// These values match the Win32 event type codes and are passed straight to the native
            /// ReportEvent as wType, so they must not be renumbered.
            /// </summary>
            Error = 1,
            Warning = 2,
            Information = 4,
        };

        /// <summary>
        /// CreateEventSource binds new sources to this log name, and DeleteEventSource requires it
        /// before deleting. EVENT_SOURCE is the fallback source when CreateEventSource or Write
        /// gets a null argument.
        /// </summary>
        private static string LOG_NAME = "Talvora OneGate";
        private static string EVENT_SOURCE = "Windows Sign-in";

        /// <summary>
        /// A null server name registers on the local computer. The returned handle must be released
        /// with DeregisterEventSource, and SetLastError lets Marshal.GetLastWin32Error report why a
        /// call failed.
        /// </summary>
        [DllImport("advapi32.dll", SetLastError = true, CharSet = CharSet.Unicode)]
        private static extern IntPtr RegisterEventSource(
            string lpUNCServerName,
            string lpSourceName);

        [DllImport("advapi32.dll", SetLastError = true, CharSet = CharSet.Unicode)]
        private static extern bool ReportEvent(
            IntPtr hEventLog,
            EventType wType,
            ushort wCategory,
            uint dwEventID,
            IntPtr lpUserSid,
            ushort wNumStrings,
            uint dwDataSize,
            string[] lpStrings,
            byte[] lpRawData);

        [DllImport("advapi32.dll", SetLastError = true)]
        private static extern bool DeregisterEventSource(IntPtr hEventLog);



        public static bool CreateEventSource(string source = null)
        {
            try
            {
                if (source is null)
                {
                    source = EVENT_SOURCE;
                }

                // SourceExists and CreateEventSource can throw, for instance when the process
                // lacks rights to read or create the registration, and the catch turns that into
                // false.
                if (!System.Diagnostics.EventLog.SourceExists(source))
                {
                    System.Diagnostics.EventLog.CreateEventSource(source, LOG_NAME);
                }
                else
                {
                    // A source of the same name under another log gives false and is not moved.
                    // CompareTo is case-sensitive, so a log name that differs only in case also
                    // fails.
                    string logname = System.Diagnostics.EventLog.LogNameFromSourceName(source, ".");
                    if (logname.CompareTo(LOG_NAME) != 0)
                    {
                        return false;
                    }
                }
            }
            catch
            {
                return false;
            }
            return true;
        }

        public static bool DeleteEventSource(string source = null)
        {
            try
            {
                // Unlike CreateEventSource and Write, null gets no default here, so omitting the
                // argument never deletes the default source.
                if (source is null)
                {
                    return false;
                }

                // Deletion goes ahead only for sources registered to LOG_NAME, so a name belonging
                // to another log is left alone and gives false.
                string logname = System.Diagnostics.EventLog.LogNameFromSourceName(source, ".");
                if (logname.CompareTo(LOG_NAME) != 0)
                {
                    return false;
                }
                System.Diagnostics.EventLog.DeleteEventSource(source);
            }
            catch
            {
                return false;
            }
            return true;
        }

        public static bool Write(string message, System.Diagnostics.EventLogEntryType type = System.Diagnostics.EventLogEntryType.Information, string source = null)
        {
            try
            {
                if (source is null)
                {
                    source = EVENT_SOURCE;
                }

                // Write never creates the source. CreateEventSource must have run first, otherwise
                // the entry is dropped and false is returned.
                if (!System.Diagnostics.EventLog.SourceExists(source))
                {
                    return false;
                }

                System.Diagnostics.EventLog.WriteEntry(source, message, type);
            }
            catch
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Logs an event by numeric ID, passing messages as insert strings. Unlike
        /// DeleteEventSource, the source is not checked against LOG_NAME.
        /// </summary>
        public static bool ReportEvent(string source, EventType type, EventId id, string[] messages)
        {
            IntPtr eventSource = RegisterEventSource(null, source);
            if (eventSource == IntPtr.Zero)
            {
                return false;
            }

            try
            {
                // Category 0, no user SID and no raw data are passed. wNumStrings comes from the
                // array length, so three messages give wNumStrings 3.
                if (!ReportEvent(
                    eventSource,
                    type,
                    0,  // no command categoriy
                    (uint)id,
                    IntPtr.Zero,
                    (ushort)messages.Count(),
                    0,   // no Raw Data
                    messages,
                    null // no Raw Data
                ))
                {
                    return false;
                }
            }
            finally
            {
                // This runs whether the native report succeeds, fails or throws, so the handle
                // from RegisterEventSource is released on every path past registration.
                DeregisterEventSource(eventSource);
            }

            return true;
        }
    }
}
