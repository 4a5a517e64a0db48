/*
 * Starts the program as a single instance and handles two command-line switches. "/u" runs an
 * update check in its own process without taking the single-instance lock, and shows an update
 * window only when an update is found. Otherwise the first instance either handles "/r", by hiding
 * the deskband and deleting the scheduled update task, or starts the WPF application and shows the
 * deskband. A later launch only broadcasts WM_SHOWME so that the running window comes forward, and
 * SignalExternalCommandLineArgs acts on the same switches inside the running instance.
 */
using Microsoft.Shell;
using Microsoft.Win32.TaskScheduler;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows;

namespace XMC
{
    public partial class App: Application, ISingleInstanceApp
    {
        [STAThread]
        public static void Main()
        {
            try
            {
                string[] args = Environment.GetCommandLineArgs();
                // args[0] is the program path, so Length > 1 means at least one more argument was
                // given.
                if (args.Length > 1 && Array.IndexOf(args, "/u") > -1)
                {
                    var updateChecker = new UpdateChecker();
                    if (updateChecker.CheckForUpdate())
                    {
                        var updateWindow = new UpdateWindow(true, true);
                        updateWindow.ShowDialog();
                    }

                    // The update path returns before the single-instance check, so it runs even
                    // while another instance is open.
                    return;
                }

                if (SingleInstance<App>.InitializeAsFirstInstance(Unique))
                {
                    if (args.Length > 1 && Array.IndexOf(args, "/r") > -1)
                    {
                        HideDeskBand();

                        using (TaskService ts = new TaskService())
                        {
                            // Passing false keeps a missing task from raising an error, so "/r"
                            // works whether or not periodic checks were ever enabled.
                            ts.RootFolder.DeleteTask(UpdateTaskName, false);
                        }

                        return;
                    }

                    var app = new App();
                    app.InitializeComponent();
                    ShowDeskBand();
                    app.Run();

                    // Reached only after the application's message loop has ended.
                    SingleInstance<App>.Cleanup();
                }
                else
                {
                    // The running instance's main window hooks this registered message and comes
                    // forward, and this process then exits without opening a window.
                    NativeMethods.PostMessage(
                        (IntPtr)NativeMethods.HWND_BROADCAST,
                        NativeMethods.WM_SHOWME,
                        IntPtr.Zero,
                        IntPtr.Zero);
                }
            }
            catch (Exception e)
            {
                // Writes the exception to error.log beside the program.
                Debug.Listeners.AddRange(new TraceListener[] { new TextWriterTraceListener(Path.Combine(Path.GetDirectoryName(Assembly.GetEntryAssembly().Location), "error.log")) });
                Trace.WriteLine(e);
                Trace.Flush();
            }
        }

        public bool SignalExternalCommandLineArgs(IList<string> args)
        {
            // Here "/u" shows the update window owned by the main window and leaves the running
            // app open.
            if (args.Count > 1 && args.Contains("/u"))
            {
                var updateChecker = new UpdateChecker();
                if (updateChecker.CheckForUpdate())
                {
                    var updateWindow = new UpdateWindow(true, true);
                    updateWindow.Owner = Application.Current.MainWindow;
                    updateWindow.ShowDialog();
                }
            }

            if (args.Count > 1 && args.Contains("/r"))
            {
                HideDeskBand();

                using (TaskService ts = new TaskService())
                {
                    ts.RootFolder.DeleteTask(UpdateTaskName, false);
                }

                // Unlike Main, which only returns, the running instance has to be shut down
                // explicitly.
                Current.Shutdown();
            }

            return true;
        }

        public static void ShowDeskBand(object state = null)
        {
            try
            {
                var tdb = (ITrayDeskBand)new TrayDeskBand();
                var guid = new Guid("F9888199-C347-4BD3-88CA-CD51B2A800F2");
                tdb.ShowDeskBand(guid);
            }
            catch (System.Runtime.InteropServices.COMException e)
            {
                // A COM failure retries a second later. The one-shot timer calls this method
                // again, and each new failure schedules another try. Holding the timer in a static
                // field keeps it from being garbage collected before it fires.
                showDeskbandTimer = new Timer(ShowDeskBand, null, 1000, Timeout.Infinite);

                try
                {
                    // Logging is best effort, so a failure to write the event log is swallowed and
                    // cannot break the retry chain.
                    EventLog.WriteEntry("XMeters", e.ToString(), EventLogEntryType.Error);
                }
                catch (Exception) { }
            }
        }

        public static void HideDeskBand()
        {
            try
            {
                var tdb = (ITrayDeskBand)new TrayDeskBand();
                var guid = new Guid("F9888199-C347-4BD3-88CA-CD51B2A800F2");
                tdb.HideDeskBand(guid);
            }
            catch (System.Runtime.InteropServices.COMException e)
            {
                // Hiding is not retried, and a COM failure is only logged.
                try
                {
                    EventLog.WriteEntry("XMeters", e.ToString(), EventLogEntryType.Error);
                }
                catch (Exception) { }
            }
        }

        public const string UpdateTaskName = "XMeters Update";
        /// <summary>
        /// Every launch must pass this same value for the single-instance check to find the first
        /// instance.
        /// </summary>
        private const string Unique = "{E121716F-1D0D-4EDA-8089-B66BF6AADFA9}";
        private static Timer showDeskbandTimer;
    }
}
