// Stand-in for the update server, which can't be had here. It answers every HTTP request on
// 127.0.0.1 with the version number that it is given.
// Start: mono UpdateServer.exe PORT VERSION, then point the UpdateUrl setting in XMC.exe.config at
// http://127.0.0.1:PORT/version.
using System;
using System.Net;
using System.Text;
using System.Threading;

namespace XMC.Stubs
{
    public class UpdateServer : IDisposable
    {
        private readonly HttpListener listener = new HttpListener();

        public UpdateServer(int port, string version)
        {
            listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
            listener.Start();
            new Thread(() => Serve(Encoding.UTF8.GetBytes(version))) { IsBackground = true }.Start();
        }

        private void Serve(byte[] answer)
        {
            try
            {
                while (true)
                {
                    var context = listener.GetContext();
                    context.Response.ContentType = "text/plain";
                    context.Response.OutputStream.Write(answer, 0, answer.Length);
                    context.Response.Close();
                }
            }
            catch (Exception) when (!listener.IsListening)
            {
                // Dispose stopped the listener.
            }
        }

        public void Dispose()
        {
            listener.Close();
        }

        public static void Main(string[] args)
        {
            using (new UpdateServer(int.Parse(args[0]), args[1]))
            {
                Console.WriteLine("Serving version " + args[1] + " on http://127.0.0.1:" + args[0] + "/");
                Thread.Sleep(Timeout.Infinite);
            }
        }
    }
}
