/*
 * Shows a message with optional, collapsible details and a single OK button.
 */
using System.Windows;

namespace ME_Game_Servers_Blocker.Dialogs
{
    public partial class InfoDialog : Window
    {
        public InfoDialog(string message, string details = "")
        {
            InitializeComponent();

            MessageText.Text = message;
            DetailsText.Text = details;

            // إخفاء DetailsText إذا كان فارغاً
            if (string.IsNullOrWhiteSpace(details))
            {
                DetailsText.Visibility = Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Closes without setting DialogResult, so ShowDialog returns false even after OK.
        /// </summary>
        private void OkButton_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
