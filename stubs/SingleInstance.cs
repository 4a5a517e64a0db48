// Stand-in for the outside single-instance helper (Microsoft.Shell), which no package registry
// serves; written from App's calls. The first launch takes a system-wide lock and listens on a
// named pipe; a later launch sends it its command-line arguments, which the first hands to the
// running App on its UI thread.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Pipes;
using System.Threading;
using System.Windows;

namespace Microsoft.Shell
{
    public interface ISingleInstanceApp
    {
        bool SignalExternalCommandLineArgs(IList<string> args);
    }

    public static class SingleInstance<TApplication> where TApplication : Application, ISingleInstanceApp
    {
        private static Mutex singleInstanceMutex;

        /// <summary>
        /// True for the first launch; a later launch passes its arguments to the first and gets false.
        /// </summary>
        public static bool InitializeAsFirstInstance(string uniqueName)
        {
            singleInstanceMutex = new Mutex(true, uniqueName, out bool firstInstance);
            if (firstInstance)
            {
                new Thread(() => ListenForArguments(uniqueName)) { IsBackground = true }.Start();
                return true;
            }

            using (var client = new NamedPipeClientStream(".", uniqueName, PipeDirection.Out))
            using (var writer = new StreamWriter(client))
            {
                client.Connect(5000);
                foreach (var arg in Environment.GetCommandLineArgs())
                {
                    writer.WriteLine(arg);
                }
            }

            return false;
        }

        public static void Cleanup()
        {
            if (singleInstanceMutex != null)
            {
                singleInstanceMutex.ReleaseMutex();
                singleInstanceMutex.Dispose();
                singleInstanceMutex = null;
            }
        }

        private static void ListenForArguments(string uniqueName)
        {
            while (true)
            {
                var args = new List<string>();
                using (var server = new NamedPipeServerStream(uniqueName, PipeDirection.In))
                using (var reader = new StreamReader(server))
                {
                    server.WaitForConnection();
                    for (string line; (line = reader.ReadLine()) != null;)
                    {
                        args.Add(line);
                    }
                }

                var app = Application.Current as TApplication;
                app?.Dispatcher.BeginInvoke(new Action(() => app.SignalExternalCommandLineArgs(args)));
            }
        }
    }
}
