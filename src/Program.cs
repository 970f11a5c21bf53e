/*
 * Runs as a console listener: command-line arguments set two flags and override node settings,
 * then a handler is registered with EventLogReader and the main thread sleeps in ten-second steps
 * while events arrive on that handler. Each event is forwarded through SystemEventSender, printed,
 * both or neither, depending on the flags. The console control handler and the ManagementException
 * path both deregister the handler before the process ends.
 */
using System;
using System.Management;
using NodeEventLogReader.Properties;
using EventLogReader;
using System.Runtime.InteropServices;
using System.Threading;

namespace Tester
{
    class Program
    {

        #region Close Handler Object and Stuff
        
        [DllImport("Kernel32")]
        public static extern Boolean SetConsoleCtrlHandler(HandlerRoutine Handler, Boolean Add);

        // A delegate type to be used as the handler routine
        // for SetConsoleCtrlHandler.
        public delegate Boolean HandlerRoutine(CtrlTypes CtrlType);

        // An enumerated type for the control messages
        // sent to the handler routine.
        public enum CtrlTypes
        {
            CTRL_C_EVENT = 0,
            CTRL_BREAK_EVENT,
            CTRL_CLOSE_EVENT,
            CTRL_LOGOFF_EVENT = 5,
            CTRL_SHUTDOWN_EVENT
        }
        
        /// <summary>
        /// Called by Windows for Ctrl+C, Ctrl+Break, close, logoff or shutdown; it deregisters the
        /// same event method that Main registered.
        /// </summary>
        private static Boolean ConsoleCtrlCheck(CtrlTypes ctrlType)
        {
            Console.WriteLine("Unregistering...");
            EventLogReader.EventLogReader.DeRegister(new SystemAccessEventHandler(SecurityLogReader_SystemAccessHandlerEventArrived));
            Console.WriteLine("Exiting...");
            // Returning false passes the signal on to the next handler, so the default one still
            // ends the process.
            return false;
        }

        // Held in a static field so that it lives as long as Windows holds the callback pointer.
        private static HandlerRoutine ctrlHandler = new HandlerRoutine(ConsoleCtrlCheck);

        #endregion

        private static bool SendEvents { get; set; }
        private static bool LogEvents { get; set; }

        static void Main(string[] args)
        {
            Program.SendEvents = true;
            Program.LogEvents = true;

            // Every argument is tested against every rule and none stop the loop, so a later "/u="
            // or URL argument overwrites an earlier one.
            foreach (String arg in args)
            {
                if ("nolog" == arg)
                {
                    Program.LogEvents = false;
                }
                if ("nosend" == arg)
                {
                    Program.SendEvents = false;
                }
                // Any argument starting with "http", including "https" URLs, becomes the node URL
                // unchanged.
                if (arg.StartsWith("http"))
                {
                    Settings.Default["NodeURL"] = arg;
                }
                if (arg.StartsWith("/p="))
                {
                    // Substring(3) drops the "/p=" prefix, so "/p=abc" stores "abc" and "/p="
                    // alone stores an empty string.
                    Settings.Default["NodePassword"] = arg.Substring(3);
                    Console.WriteLine("NodePassword set from command line.");
                }
                if (arg.StartsWith("/u="))
                {
                    Settings.Default["NodeUser"] = arg.Substring(3);
                }
            }

            Console.WriteLine("NodeURL set to " + Settings.Default.NodeURL);
            Console.WriteLine("NodeUser set to " + Settings.Default.NodeUser);

            // Installed before registration so a signal during the wait loop reaches
            // ConsoleCtrlCheck.
            SetConsoleCtrlHandler(ctrlHandler, true);
            try
            {
                EventLogReader.EventLogReader.Register(new SystemAccessEventHandler(SecurityLogReader_SystemAccessHandlerEventArrived));
                Console.WriteLine("Waiting for events...");
                // The loop never ends on its own, so the catch below is reached only if Register
                // throws.
                while (true)
                {
                    Thread.Sleep(10000);
                }
            }
            catch (ManagementException e)
            {
                Console.WriteLine("Exception: " + e.Message);
                // Keeps the error message visible for ten seconds before the program exits.
                Thread.Sleep(10000);
            }
            Console.WriteLine("Exiting...");
            EventLogReader.EventLogReader.DeRegister(new SystemAccessEventHandler(SecurityLogReader_SystemAccessHandlerEventArrived));
        }

        /// <summary>
        /// Runs once per event raised by EventLogReader; the two flags are independent, so "nolog
        /// nosend" makes it do nothing.
        /// </summary>
        private static void SecurityLogReader_SystemAccessHandlerEventArrived(object sender, SystemAccessEventArgs e)
        {
            if (Program.SendEvents)
            {
                SystemEventSender.Send(e, null);
            }
            if (Program.LogEvents)
            {
                Console.WriteLine("==== Got an event for user: " + e.loginName
                    + " of type " + e.eventType + " at " + e.loginTime); 
            }
        }
    }
}
