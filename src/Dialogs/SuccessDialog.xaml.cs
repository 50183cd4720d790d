/*
 * Shows a success message with optional details; whitespace-only details are collapsed.
 */
using System.Windows;

namespace ME_Game_Servers_Blocker.Dialogs
{
    public partial class SuccessDialog : Window
    {
        public SuccessDialog(string message, string details = "")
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
        /// Unlike InfoDialog, OK sets DialogResult to true, so ShowDialog reports true after OK.
        /// </summary>
        private void OkButton_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
            Close();
        }
    }
}
