/*
 * Watches the Windows Security event log through WMI and turns logon and logoff entries into
 * SystemAccessEventArgs for the registered handlers, while SystemEventSender posts one such event
 * as form values to the configured URL. Register adds a handler to a shared static delegate and
 * creates and starts one watcher on the first registration. DeRegister removes a handler and stops
 * and drops the watcher once the delegate becomes null. Watcher_EventArrived filters each new log
 * entry by event code before it calls the handlers.
 */
using System;
using System.Collections.Specialized;
using System.Diagnostics;
using System.Management;
using System.Net;
using NodeEventLogReader.Properties;

namespace EventLogReader
{
    public delegate void SystemAccessEventHandler(object sender, SystemAccessEventArgs e);

    public class SystemAccessEventArgs : EventArgs
    {
        public String loginName, eventType;
        public DateTime loginTime;
    }

    public class EventLogReader
    {
        /// <summary>
        /// A null delegate means no handler remains, which DeRegister uses as its cue to stop the
        /// watcher.
        /// </summary>
        private static SystemAccessEventHandler handlers;
        private static ManagementEventWatcher watcher;

        public static void Register(SystemAccessEventHandler handler)
        {
            handlers += handler;
            if (watcher == null)
            {
                // The WQL query asks for newly created Win32_NTLogEvent instances in the Security
                // log, checked at a one-second polling interval.
                watcher = new ManagementEventWatcher("SELECT * FROM __InstanceCreationEvent WITHIN 1 WHERE TargetInstance ISA 'Win32_NTLogEvent' AND TargetInstance.Logfile = 'Security'");
                watcher.EventArrived += Watcher_EventArrived;
                watcher.Start();
            }
        }

        public static void DeRegister(SystemAccessEventHandler handler)
        {
            handlers -= handler;
            if (handlers == null)
            {
                watcher.Stop();
                watcher = null;
            }
        }

        private static void Watcher_EventArrived(object sender, EventArrivedEventArgs e)
        {
            ManagementBaseObject entry = (ManagementBaseObject)e.NewEvent["TargetInstance"];
            int code = Convert.ToInt32(entry["EventCode"]);
            // Windows uses 4624 for a logon and 4634 and 4647 for logoffs; entries with any other
            // code are ignored.
            if (code == 4624 || code == 4634 || code == 4647)
            {
                // The account name is at insertion string 5 for a logon and at 1 for either logoff
                // code, so code 4647 reads InsertionStrings[1]; handlers receive null as the
                // sender.
                handlers(null, new SystemAccessEventArgs
                {
                    loginName = ((String[])entry["InsertionStrings"])[code == 4624 ? 5 : 1],
                    eventType = code == 4624 ? "Logon" : "Logoff",
                    loginTime = ManagementDateTimeConverter.ToDateTime((String)entry["TimeGenerated"])
                });
            }
        }
    }

    public class SystemEventSender
    {
        /// <summary>
        /// Posts the three fields with credentials from Settings and writes loginTime in the
        /// round-trip "o" format. Any exception is caught and not rethrown: it goes to the given
        /// EventLog as an error, or to the console when log is null.
        /// </summary>
        public static void Send(SystemAccessEventArgs e, EventLog log)
        {
            try
            {
                new WebClient { Credentials = new NetworkCredential(Settings.Default.NodeUser, Settings.Default.NodePassword) }.UploadValues(Settings.Default.NodeURL,
                    new NameValueCollection { { "loginName", e.loginName }, { "eventType", e.eventType }, { "loginTime", e.loginTime.ToString("o") } });
            }
            catch (Exception ex)
            {
                if (log != null)
                {
                    log.WriteEntry("Sending failed: " + ex.Message, EventLogEntryType.Error);
                    return;
                }
                Console.WriteLine("Sending failed: " + ex.Message);
            }
        }
    }
}
