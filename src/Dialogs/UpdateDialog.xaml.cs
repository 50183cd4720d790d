/*
 * Displays the current and available version strings and offers to open the download page with the
 * default handler.
 */
using System.Windows;
using System.Windows.Controls;

namespace ME_Game_Servers_Blocker.Dialogs
{
    public partial class UpdateDialog : Window
    {
        public UpdateDialog(string currentVersion, string newVersion, bool showDownloadButton = true)
        {
            InitializeComponent();

            CurrentVersionText.Text = currentVersion;
            NewVersionText.Text = newVersion;

            // With the download button hidden, the dialog acts as a notice and its other button
            // reads OK. Only exactly equal version strings switch to the up-to-date text, so "1.0"
            // against "1.0.0" keeps the update wording.
            if (!showDownloadButton)
            {
                DownloadButton.Visibility = Visibility.Collapsed;
                LaterButton.Content = "OK";

                // تغيير العنوان إذا كان على أحدث إصدار
                if (currentVersion == newVersion)
                {
                    this.Title = "Up to Date";
                    HeaderText.Text = "✓ You're Up to Date!";
                    MessageText.Text = "You already have the latest version installed.";
                }
            }
        }

        private void DownloadButton_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // UseShellExecute lets the shell open the address. Any launch failure is
                // swallowed, and the dialog still closes with true.
                System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo
                {
                    FileName = "https://downloads.example/servers-blocker",
                    UseShellExecute = true
                });
            }
            catch { }

            DialogResult = true;
            Close();
        }

        private void LaterButton_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
            Close();
        }
    }
}
