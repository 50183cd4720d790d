/*
 * Asks the user to confirm a reset; ShowDialog returns true only when Yes is pressed.
 */
using System.Windows;

namespace ME_Game_Servers_Blocker.Dialogs
{
    public partial class ResetConfirmDialog : Window
    {
        public ResetConfirmDialog()
        {
            InitializeComponent();
        }

        private void YesButton_Click(object sender, RoutedEventArgs e)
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
