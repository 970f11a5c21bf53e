// Stand-in for WMI: instances read from standard input (README).
using System.Collections.Generic;
using System.IO;
using System.Threading;

namespace System.Management
{
    public class ManagementException : Exception
    {
        public ManagementException(string message) : base(message)
        {
        }
    }

    public class ManagementBaseObject : Dictionary<string, object>
    {
    }

    public class EventArrivedEventArgs : EventArgs
    {
        public ManagementBaseObject NewEvent;
    }

    public class ManagementEventWatcher
    {
        private volatile bool started;

        public event EventHandler<EventArrivedEventArgs> EventArrived;

        /// <summary>
        /// This stub ignores the query, unlike the library watcher, which subscribes to the given
        /// WQL query.
        /// </summary>
        public ManagementEventWatcher(string query)
        {
        }

        public void Start()
        {
            if (Environment.UserName != "root")
            {
                throw new ManagementException("Access denied");
            }
            started = true;
            new Thread(Read) { IsBackground = true }.Start();
        }

        public void Stop()
        {
            // Here Stop only clears the flag, so the reading thread ends only after its next line
            // arrives.
            started = false;
        }

        private void Read()
        {
            StreamReader input = new StreamReader(Console.OpenStandardInput());
            string line;
            while ((line = input.ReadLine()) != null && started)
            {
                ManagementBaseObject instance = new ManagementBaseObject();
                foreach (string pair in line.Split('\t'))
                {
                    string[] nameValue = pair.Split('=');
                    instance[nameValue[0]] = nameValue[1].Contains("|") ? (object)nameValue[1].Split('|') : nameValue[1];
                }
                EventArrived(this, new EventArrivedEventArgs { NewEvent = new ManagementBaseObject { { "TargetInstance", instance } } });
            }
        }
    }

    public static class ManagementDateTimeConverter
    {
        public static DateTime ToDateTime(string dmtfDate)
        {
            return DateTime.ParseExact(dmtfDate.Remove(21), "yyyyMMddHHmmss.ffffff", null).AddMinutes(-int.Parse(dmtfDate.Substring(21))).ToLocalTime();
        }
    }
}
