/*
 * Modal confirmation showing a message and optional details; ShowDialog returns true only after
 * Delete is pressed.
 */
using System.Windows;

namespace ME_Game_Servers_Blocker.Dialogs
{
    public partial class DeleteConfirmDialog : Window
    {
        /// <summary>
        /// Whitespace-only details are still assigned but collapsed, so that block takes no layout
        /// space.
        /// </summary>
        public DeleteConfirmDialog(string message, string details = "")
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

        private void DeleteButton_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
            Close();
        }

        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
            Close();
        }
    }
}
