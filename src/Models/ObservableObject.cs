/*
 * Supplies change notification for bindable objects, a per-game row model that ties a firewall
 * rule to what is displayed, and a parameterless command wrapper. GameModel moves data both ways:
 * the IsBlocked setter pushes a user's toggle out to the firewall service through
 * UpdateBlockingStatus, while UpdateStatus reads the rule back and writes the backing field
 * directly. The shared _isUpdatingStatus flag keeps those two paths apart, so a refresh never
 * loops into a firewall write. Edit and delete run as RelayCommands that show modal dialogs,
 * change the rule and icon mapping, then report to the owner through OnDeleteRequested and
 * OnStatusChanged.
 */
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using ME_Game_Servers_Blocker.Dialogs;
using ME_Game_Servers_Blocker.Services;

namespace ME_Game_Servers_Blocker.Models
{
    public class ObservableObject : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Compares with object.Equals, so types that override Equals compare by value; when the
        /// values match it stores nothing, raises no event and returns false, which lets IsBlocked
        /// act only on a real change.
        /// </summary>
        protected bool SetProperty<T>(ref T field, T value, [CallerMemberName] string propertyName = null)
        {
            if (Equals(field, value)) return false;
            field = value;
            OnPropertyChanged(propertyName);
            return true;
        }
    }

    public class GameModel : ObservableObject
    {
        private readonly FirewallService _firewallService;
        private readonly IconConfigService _iconConfigService;
        private string _gameName;
        private string _gamePath;
        private string _iconPath;
        private bool _isBlocked;
        private string _status;
        private Brush _statusColor;
        private string _ruleName;
        /// <summary>
        /// While true, the IsBlocked setter drops every write, so a change raised during a refresh
        /// or rollback cannot re-enter UpdateBlockingStatus.
        /// </summary>
        private bool _isUpdatingStatus;
        private bool _isCustomGame;

        public GameModel(FirewallService firewallService)
        {
            _firewallService = firewallService;
            _iconConfigService = new IconConfigService();
            SettingsCommand = new RelayCommand(OpenSettings);
            DeleteCommand = new RelayCommand(DeleteGame);
        }

        public string GameName
        {
            get => _gameName;
            set => SetProperty(ref _gameName, value);
        }

        public string GamePath
        {
            get => _gamePath;
            set => SetProperty(ref _gamePath, value);
        }

        public string IconPath
        {
            get => _iconPath;
            set => SetProperty(ref _iconPath, value);
        }

        public bool IsBlocked
        {
            get => _isBlocked;
            set
            {
                // A dropped write is not stored either, so the backing field keeps whatever the
                // refresh or rollback set.
                if (_isUpdatingStatus) return;
                if (SetProperty(ref _isBlocked, value))
                {
                    // Firewall work runs only when the value really changed; assigning the current
                    // value again does nothing.
                    UpdateBlockingStatus(value);
                }
            }
        }

        public string Status
        {
            get => _status;
            set => SetProperty(ref _status, value);
        }

        public Brush StatusColor
        {
            get => _statusColor;
            set => SetProperty(ref _statusColor, value);
        }

        public string RuleName
        {
            get => _ruleName;
            set => SetProperty(ref _ruleName, value);
        }

        public bool IsCustomGame
        {
            get => _isCustomGame;
            set => SetProperty(ref _isCustomGame, value);
        }

        /// <summary>
        /// Edit and delete are hidden only for the row whose name is exactly "BLOCK ALL PROGRAMS";
        /// the comparison is case-sensitive.
        /// </summary>
        public Visibility ShowActionButtons => 
            GameName == "BLOCK ALL PROGRAMS" ? Visibility.Collapsed : Visibility.Visible;

        public ICommand SettingsCommand { get; }
        public ICommand DeleteCommand { get; }
        public Action<GameModel> OnDeleteRequested { get; set; }
        public Action OnStatusChanged { get; set; }

        /// <summary>
        /// The rule is deleted under its old name and recreated under one built from the
        /// unconverted dialog name, while GameName is stored upper-cased. If either firewall call
        /// throws, the properties keep their old values and the exception leaves the command.
        /// </summary>
        private void OpenSettings()
        {
            var dialog = new EditGameDialog(GameName, GamePath, IconPath);
            dialog.Owner = Application.Current.MainWindow;
            var result = dialog.ShowDialog();
            
            if (result == true)
            {
                string oldRuleName = RuleName;
                string newRuleName = $"Block {dialog.GameName} ME Server by Callelor";

                _firewallService.DeleteRule(oldRuleName);
                _firewallService.AddRuleWithPath(newRuleName, dialog.GamePath);

                GameName = dialog.GameName.ToUpper();
                GamePath = dialog.GamePath;
                IconPath = dialog.IconPath;
                RuleName = newRuleName;
                
                _iconConfigService.SaveIconPath(newRuleName, dialog.IconPath);

                // Blocks the UI thread for 500 ms before UpdateStatus re-reads the recreated rule,
                // whose enabled state then decides IsBlocked.
                System.Threading.Thread.Sleep(500);
                UpdateStatus();
            }
        }

        /// <summary>
        /// The rule and icon mapping are removed and the success dialog is shown before the owner
        /// is told, so the row stays in the list until the user closes that dialog.
        /// </summary>
        private void DeleteGame()
        {
            var confirmDialog = new DeleteConfirmDialog(
                $"Are you sure you want to delete '{GameName}'?",
                "This will permanently remove the firewall rule for this game.");
            confirmDialog.Owner = Application.Current.MainWindow;
            var result = confirmDialog.ShowDialog();
            
            if (result == true)
            {
                _firewallService.DeleteRule(RuleName);
                _iconConfigService.DeleteIconMapping(RuleName);
                
                var successDialog = new SuccessDialog($"'{GameName}' has been deleted successfully!", "");
                successDialog.Owner = Application.Current.MainWindow;
                successDialog.ShowDialog();
                
                OnDeleteRequested?.Invoke(this);
            }
        }

        private void UpdateBlockingStatus(bool enable)
        {
            var (firewallExists, ruleEnabled) = _firewallService.CheckRuleStatus(RuleName);
            // Only a missing rule is recreated, and only when blocking is being turned on;
            // disabling a missing rule goes straight to the status update below.
            bool actualRuleExists = _firewallService.RuleExists(RuleName);

            if (!actualRuleExists && enable)
            {
                try
                {
                    // The all-programs row's GamePath holds descriptive text rather than a file,
                    // so its rule is added through AddMERule; every other row adds a rule tied to
                    // GamePath.
                    if (GameName == "BLOCK ALL PROGRAMS")
                    {
                        _firewallService.AddMERule(RuleName);
                    }
                    else
                    {
                        _firewallService.AddRuleWithPath(RuleName, GamePath);
                    }
                    System.Threading.Thread.Sleep(300);
                }
                catch (Exception ex)
                {
                    MessageBox.Show(
                        $"Failed to recreate firewall rule: {ex.Message}", 
                        "Error", 
                        MessageBoxButton.OK, 
                        MessageBoxImage.Error);
                    
                    // Rolls the toggle back without passing through the setter: the flag is raised
                    // so the change notified next cannot re-enter, then cleared. Status text and
                    // brush stay as they were.
                    _isUpdatingStatus = true;
                    _isBlocked = false;
                    OnPropertyChanged(nameof(IsBlocked));
                    _isUpdatingStatus = false;
                    return;
                }
            }

            // Status text and brush follow the requested value, not a re-read of the rule; the
            // next UpdateStatus call replaces them with the rule's real state.
            Status = enable ? "Blocked" : "Not Blocked";
            StatusColor = enable ? new SolidColorBrush(Color.FromRgb(34, 197, 94)) : new SolidColorBrush(Color.FromRgb(239, 68, 68));
            _firewallService.EnableRule(RuleName, enable);
            
            OnStatusChanged?.Invoke();
        }

        /// <summary>
        /// Shows Blocked only when the rule both exists and is enabled, so an existing but disabled
        /// rule, or a missing one, shows "Not Blocked". It writes _isBlocked directly and raises
        /// the change itself, so no firewall call is made and OnStatusChanged is not invoked.
        /// </summary>
        public void UpdateStatus()
        {
            _isUpdatingStatus = true;
            var (firewallExists, ruleEnabled) = _firewallService.CheckRuleStatus(RuleName);
            
            if (firewallExists && ruleEnabled)
            {
                Status = "Blocked";
                StatusColor = new SolidColorBrush(Color.FromRgb(34, 197, 94));
                _isBlocked = true;
            }
            else
            {
                Status = "Not Blocked";
                StatusColor = new SolidColorBrush(Color.FromRgb(239, 68, 68));
                _isBlocked = false;
            }
            
            OnPropertyChanged(nameof(IsBlocked));
            _isUpdatingStatus = false;
        }
    }

    public class RelayCommand : ICommand
    {
        private readonly Action _execute;
        private readonly Func<bool> _canExecute;

        public RelayCommand(Action execute, Func<bool> canExecute = null)
        {
            _execute = execute ?? throw new ArgumentNullException(nameof(execute));
            _canExecute = canExecute;
        }

        /// <summary>
        /// Forwards subscriptions to CommandManager.RequerySuggested, so WPF re-asks CanExecute
        /// whenever it suggests a requery instead of this class raising the event.
        /// </summary>
        public event EventHandler CanExecuteChanged
        {
            add => CommandManager.RequerySuggested += value;
            remove => CommandManager.RequerySuggested -= value;
        }

        /// <summary>
        /// Both members ignore the command parameter; with no predicate the command can always
        /// execute.
        /// </summary>
        public bool CanExecute(object parameter) => _canExecute == null || _canExecute();
        public void Execute(object parameter) => _execute();
    }
}
