/*
 * Builds the main window's XAML, then binds its controls to a fresh MainViewModel.
 */
using System.Windows;
using ME_Game_Servers_Blocker.ViewModels;

namespace ME_Game_Servers_Blocker
{
    public partial class MainWindow : Window
    {
        public MainWindow()
        {
            InitializeComponent();
            DataContext = new MainViewModel();
        }
    }
}
