/*
 * Runs UpdateChecker against the UpdateServer stub on a free loopback port. A higher version
 * counts as an update; the same version, an answer that is no version, or no server all give
 * false.
 */
using System;
using System.Net;
using System.Net.Sockets;
using XMC.Stubs;
using Xunit;

namespace XMC.Tests
{
    public class UpdateCheckerTests
    {
        private static int FreePort()
        {
            // Port 0 lets the system pick a free port, which is stopped again so that the stub can
            // bind it.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        private static bool CheckAgainst(string served)
        {
            int port = FreePort();
            var checker = new UpdateChecker { UpdateUrl = "http://127.0.0.1:" + port + "/version" };
            // Without a server the request fails, and CheckForUpdate catches the WebException and
            // returns false.
            if (served == null)
            {
                return checker.CheckForUpdate();
            }

            using (new UpdateServer(port, served))
            {
                return checker.CheckForUpdate();
            }
        }

        [Fact]
        public void NewerVersionIsAnUpdate()
        {
            var running = new Version(Constants.VersionString);
            // Raises the build number by one, so 1.2.3 becomes 1.2.4.
            Assert.True(CheckAgainst(new Version(running.Major, running.Minor, running.Build + 1).ToString()));
        }

        [Theory]
        [InlineData("running")]
        [InlineData("no version")]
        [InlineData(null)]
        public void NoUpdateFromSameVersionBadAnswerOrNoServer(string served)
        {
            Assert.False(CheckAgainst(served == "running" ? Constants.VersionString : served));
        }
    }
}
