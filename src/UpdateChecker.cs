using System;
using System.Configuration;
using System.Net;

namespace XMC
{
    /// <summary>
    /// Asks the update server for the newest version.
    /// </summary>
    public class UpdateChecker
    {
        /// <summary>
        /// Where the server answers with the newest version number: the "UpdateUrl" setting.
        /// </summary>
        public string UpdateUrl = ConfigurationManager.AppSettings["UpdateUrl"];

        /// <summary>
        /// The version that the last successful check read from the server.
        /// </summary>
        public static Version NewestVersion { get; private set; }

        /// <summary>
        /// True when the server names a version newer than the running one; false when it does
        /// not, and when it can't be reached or answers no version.
        /// </summary>
        public bool CheckForUpdate()
        {
            try
            {
                using (var client = new WebClient())
                {
                    if (!Version.TryParse(client.DownloadString(UpdateUrl).Trim(), out Version newest))
                    {
                        return false;
                    }

                    NewestVersion = newest;
                    return newest > new Version(Constants.VersionString);
                }
            }
            catch (WebException)
            {
                return false;
            }
        }
    }
}
