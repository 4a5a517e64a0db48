using System.Configuration;
using System.Diagnostics;
using System.Windows;

namespace XMC
{
    public partial class UpdateWindow : Window
    {
        /// <param name="updateAvailable">Names the newer version that the last check found; else tells that this one is the newest.</param>
        /// <param name="offerDownload">Shows the button that opens the download page.</param>
        public UpdateWindow(bool updateAvailable, bool offerDownload)
        {
            InitializeComponent();
            message.Text = updateAvailable
                ? "Version " + UpdateChecker.NewestVersion + " is available. This is version " + Constants.VersionString + "."
                : "Version " + Constants.VersionString + " is the newest.";
            downloadButton.Visibility = offerDownload ? Visibility.Visible : Visibility.Collapsed;
        }

        private void Download_Click(object sender, RoutedEventArgs e)
        {
            Process.Start(ConfigurationManager.AppSettings["DownloadUrl"]);
            Close();
        }
    }
}
