/*
 * Drives the main window: it builds the list of game rows, keeps the blocked and unblocked counts,
 * polls every row and the firewall itself every five seconds, and backs the update-check, add-game
 * and reset commands. The constructor refreshes rule addresses through the firewall service before
 * any row is built, then loads rows, starts the timer, reads firewall state and runs the startup
 * checks, creating the commands last. The list starts with the fixed all-programs row, followed by
 * one row per custom rule the firewall service returns. Rows call back into UpdateStatistics and
 * RemoveGame, so per-row actions keep the counts and the collection in step.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using ME_Game_Servers_Blocker.Dialogs;
using ME_Game_Servers_Blocker.Models;
using ME_Game_Servers_Blocker.Services;

namespace ME_Game_Servers_Blocker.ViewModels
{
    public class MainViewModel : ObservableObject
    {
        private const string CURRENT_VERSION = "3.1.3";
        private readonly FirewallService _firewallService;
        private readonly IconConfigService _iconConfigService;
        private readonly NotificationService _notificationService;
        /// <summary>
        /// A DispatcherTimer raises Tick on the UI thread, so the handler can set the rows' bound
        /// properties directly.
        /// </summary>
        private DispatcherTimer _statusTimer;
        private string _firewallStatus;
        private Brush _firewallStatusColor;
        /// <summary>
        /// After UpdateStatistics runs, ActiveGames plus InactiveGames equals TotalGames.
        /// </summary>
        private int _totalGames;
        private int _activeGames;
        private int _inactiveGames;

        public ObservableCollection<GameModel> Games { get; }
        public string FirewallStatus 
        { 
            get => _firewallStatus; 
            set => SetProperty(ref _firewallStatus, value); 
        }
        public Brush FirewallStatusColor 
        { 
            get => _firewallStatusColor; 
            set => SetProperty(ref _firewallStatusColor, value); 
        }
        public int TotalGames 
        { 
            get => _totalGames; 
            set => SetProperty(ref _totalGames, value); 
        }
        public int ActiveGames 
        { 
            get => _activeGames; 
            set => SetProperty(ref _activeGames, value); 
        }
        public int InactiveGames 
        { 
            get => _inactiveGames; 
            set => SetProperty(ref _inactiveGames, value); 
        }

        public ICommand CheckForUpdateCommand { get; }
        public ICommand AddGameCommand { get; }
        public ICommand ResetAllCommand { get; }

        public MainViewModel()
        {
            _firewallService = new FirewallService();
            _iconConfigService = new IconConfigService();
            _notificationService = new NotificationService();
            Games = new ObservableCollection<GameModel>();
            
            _firewallService.UpdateAllRulesIPs();
            
            InitializeGames();
            InitializeStatusTimer();
            CheckFirewallStatus();
            // The update check downloads synchronously, so the constructor waits for the request
            // to finish or fail before continuing.
            CheckForUpdatesOnStartup();
            CheckForNotificationOnStartup();

            CheckForUpdateCommand = new RelayCommand(CheckForUpdate);
            AddGameCommand = new RelayCommand(AddNewGame);
            ResetAllCommand = new RelayCommand(ResetAll);
        }

        private void InitializeGames()
        {
            // This row's GamePath holds descriptive text, not a file; GameModel recognises the row
            // by its exact name and builds its rule without a path.
            var allServersRule = new GameModel(_firewallService)
            {
                GameName = "BLOCK ALL PROGRAMS",
                GamePath = "Blocks all programs from connecting to Middle East servers",
                IconPath = "/icons/all_block_programs.png",
                RuleName = "Block All ME Servers by Callelor"
            };
            
            // The rule is created if missing and then disabled, so this row starts unblocked on
            // every launch and after every reset.
            _firewallService.EnsureRuleExists(allServersRule.RuleName);
            _firewallService.EnableRule(allServersRule.RuleName, false);
            // No OnDeleteRequested is wired because this row's delete button is hidden.
            allServersRule.OnStatusChanged = () => UpdateStatistics();
            allServersRule.UpdateStatus();
            Games.Add(allServersRule);

            LoadExistingCustomRules();
        }

        private void LoadExistingCustomRules()
        {
            var allRules = _firewallService.GetAllMERules();
            
            foreach (var (ruleName, ruleAppPath, dirAppPath) in allRules)
            {
                // Rules already present by name, such as the fixed row's rule if the service
                // returns it, are skipped so no rule gets two rows.
                bool isAlreadyAdded = false;
                foreach (var game in Games)
                {
                    if (game.RuleName == ruleName)
                    {
                        isAlreadyAdded = true;
                        break;
                    }
                }
                
                if (!isAlreadyAdded)
                {
                    // Recovers the display name from the rule name built in AddNewGame, e.g.
                    // "Block Valorant ME Server by Callelor" gives "Valorant", shown as
                    // "VALORANT".
                    var gameName = System.Text.RegularExpressions.Regex.Replace(ruleName, "^Block (.*) ME Server by Callelor$", "$1");
                    // The saved icon is looked up by rule name, the same key SaveIconPath and
                    // DeleteIconMapping use.
                    var iconPath = _iconConfigService.GetIconPath(ruleName);
                    
                    var loadedGame = new GameModel(_firewallService)
                    {
                        GameName = gameName.ToUpper(),
                        GamePath = ruleAppPath,
                        IconPath = iconPath,
                        RuleName = ruleName,
                        IsCustomGame = true
                    };
                    
                    loadedGame.OnDeleteRequested = RemoveGame;
                    loadedGame.OnStatusChanged = () => UpdateStatistics();
                    loadedGame.UpdateStatus();
                    Games.Add(loadedGame);
                }
            }
            
            // Counts are computed once after all rows are loaded, since a row's UpdateStatus does
            // not invoke OnStatusChanged.
            UpdateStatistics();
        }

        /// <summary>
        /// Recounts from scratch by reading each row's IsBlocked; for example three rows with one
        /// blocked give Total 3, Active 1, Inactive 2.
        /// </summary>
        private void UpdateStatistics()
        {
            TotalGames = Games.Count;
            ActiveGames = 0;
            InactiveGames = 0;

            foreach (var game in Games)
            {
                if (game.IsBlocked)
                    ActiveGames++;
                else
                    InactiveGames++;
            }
        }

        /// <summary>
        /// Called through OnDeleteRequested after the row has already deleted its firewall rule and
        /// icon mapping; this removes the mapping again, drops the row and recounts.
        /// </summary>
        private void RemoveGame(GameModel game)
        {
            _iconConfigService.DeleteIconMapping(game.RuleName);
            Games.Remove(game);
            UpdateStatistics();
        }

        /// <summary>
        /// Falls back to a fixed explanatory text when the service returns a null or empty path.
        /// </summary>
        private string GetGamePath(string ruleName)
        {
            var gamePath = _firewallService.GetRulePath(ruleName);
            return string.IsNullOrEmpty(gamePath) ? "No specific game selected - Blocking all games" : gamePath;
        }

        private void InitializeStatusTimer()
        {
            _statusTimer = new DispatcherTimer
            {
                Interval = TimeSpan.FromSeconds(5)
            };
            // Each tick re-reads every row's rule and the firewall state, so rule changes made
            // outside the application show up within five seconds.
            _statusTimer.Tick += (s, e) => UpdateAllStatuses();
            _statusTimer.Start();
        }

        private void UpdateAllStatuses()
        {
            foreach (var game in Games)
            {
                game.UpdateStatus();
            }
            
            CheckFirewallStatus();
        }

        private void CheckFirewallStatus()
        {
            bool isEnabled = _firewallService.IsFirewallEnabled();
            if (isEnabled)
            {
                FirewallStatus = "Enabled";
                FirewallStatusColor = new SolidColorBrush(Color.FromRgb(34, 197, 94));
            }
            else
            {
                FirewallStatus = "Disabled";
                FirewallStatusColor = new SolidColorBrush(Color.FromRgb(239, 68, 68));
            }
        }

        /// <summary>
        /// Any failure here, network or otherwise, is swallowed so startup carries on without a
        /// dialog.
        /// </summary>
        private void CheckForUpdatesOnStartup()
        {
            try
            {
                using (var client = new System.Net.WebClient())
                {
                    client.Headers.Add("user-agent", "ME Game Servers Blocker");
                    // Trim drops surrounding whitespace such as a trailing newline, which would
                    // otherwise make matching versions compare as different.
                    string latestVersion = client.DownloadString("https://callelor.example/update/OSB_Version.txt").Trim();

                    // Any mismatch counts, including a remote version older than this one, since
                    // the strings are compared for equality only.
                    if (latestVersion != CURRENT_VERSION)
                    {
                        // Queued at Background priority instead of shown inline, so the
                        // constructor returns and higher-priority dispatcher work runs before the
                        // modal dialog opens.
                        Application.Current.Dispatcher.BeginInvoke(new Action(() =>
                        {
                            var dialog = new UpdateDialog(CURRENT_VERSION, latestVersion, true)
                            {
                                Owner = Application.Current.MainWindow
                            };
                            dialog.ShowDialog();
                        }), System.Windows.Threading.DispatcherPriority.Background);
                    }
                }
            }
            catch
            {
            }
        }

        private void CheckForNotificationOnStartup()
        {
            _notificationService.CheckForNotificationOnStartup();
        }

        /// <summary>
        /// Unlike the startup check this always shows a dialog: the newer version with the update
        /// flag set, the current version twice when they match, or a failure marker in place of the
        /// latest version when the download throws.
        /// </summary>
        private void CheckForUpdate()
        {
            try
            {
                using (var client = new System.Net.WebClient())
                {
                    string latestVersion = client.DownloadString("https://callelor.example/update/OSB_Version.txt").Trim();

                    if (latestVersion != CURRENT_VERSION)
                    {
                        var dialog = new UpdateDialog(CURRENT_VERSION, latestVersion, true)
                        {
                            Owner = Application.Current.MainWindow
                        };
                        dialog.ShowDialog();
                    }
                    else
                    {
                        var dialog = new UpdateDialog(CURRENT_VERSION, CURRENT_VERSION, false)
                        {
                            Owner = Application.Current.MainWindow
                        };
                        dialog.ShowDialog();
                    }
                }
            }
            catch
            {
                var dialog = new UpdateDialog(CURRENT_VERSION, "❌", false)
                {
                    Owner = Application.Current.MainWindow
                };
                dialog.ShowDialog();
            }
        }

        /// <summary>
        /// Validates the dialog input, rejects duplicates, replaces any firewall rule of the same
        /// name, saves the icon and then adds the row; a bad path, a duplicate or a firewall
        /// failure ends in a dialog and leaves the list unchanged, while a failed icon save is
        /// ignored.
        /// </summary>
        private void AddNewGame()
        {
            try
            {
                var dialog = new AddGameDialog();
                dialog.Owner = Application.Current.MainWindow;
                var result = dialog.ShowDialog();
                
                if (result == true)
                {
                    // An empty path passes; only a non-empty path naming a missing file is
                    // rejected.
                    if (!string.IsNullOrEmpty(dialog.GamePath) && !System.IO.File.Exists(dialog.GamePath))
                    {
                        var invalidPathDialog = new InfoDialog("Invalid Game Path", 
                            "The selected game file does not exist or cannot be accessed. " +
                            "Please select a valid game executable.")
                        {
                            Owner = Application.Current.MainWindow
                        };
                        invalidPathDialog.ShowDialog();
                        return;
                    }

                    // LoadExistingCustomRules reverses this pattern with a regex to recover the
                    // name on the next launch.
                    string ruleName = $"Block {dialog.GameName} ME Server by Callelor";
                    
                    foreach (var game in Games)
                    {
                        // Paths are compared case-insensitively, so C:\Games\x.exe matches
                        // c:\games\X.EXE; two null paths also count as equal.
                        if (game.RuleName == ruleName || game.GamePath?.ToLower() == dialog.GamePath?.ToLower())
                        {
                            var duplicateDialog = new InfoDialog(
                                $"'{dialog.GameName}' is already in your list!", 
                                "This game has been previously added. You cannot add it again.")
                            {
                                Owner = Application.Current.MainWindow
                            };
                            duplicateDialog.ShowDialog();
                            return;
                        }
                    }

                    var newGame = new GameModel(_firewallService)
                    {
                        GameName = dialog.GameName.ToUpper(),
                        GamePath = dialog.GamePath,
                        IconPath = string.IsNullOrWhiteSpace(dialog.IconPath) || dialog.IconPath == "/icons/Default_icon.png" 
                            ? "/icons/Default_icon.png" 
                            : dialog.IconPath,
                        RuleName = ruleName,
                        IsCustomGame = true
                    };

                    newGame.OnDeleteRequested = RemoveGame;
                    newGame.OnStatusChanged = () => UpdateStatistics();

                    try
                    {
                        // Any existing rule with this name is removed first, so the rule created
                        // next uses the chosen path.
                        _firewallService.DeleteRule(ruleName);
                        _firewallService.AddRuleWithPath(ruleName, dialog.GamePath);
                    }
                    catch (Exception ex)
                    {
                        var errorDialog = new InfoDialog("Firewall Error", 
                            $"Failed to create firewall rule. Error: {ex.Message}\n\n" +
                            $"Please make sure:\n" +
                            $"• Windows Firewall service is running\n" +
                            $"• You have administrator privileges\n" +
                            $"• The game path is valid")
                        {
                            Owner = Application.Current.MainWindow
                        };
                        errorDialog.ShowDialog();
                        // The row is never added when the rule cannot be created.
                        return;
                    }

                    try
                    {
                        // A failed icon save is ignored and the row is still added.
                        _iconConfigService.SaveIconPath(ruleName, newGame.IconPath);
                    }
                    catch
                    {
                    }

                    // Reads the new rule's actual state so the row shows it before entering the
                    // list.
                    newGame.UpdateStatus();
                    
                    Games.Add(newGame);
                    UpdateStatistics();

                    var successDialog = new SuccessDialog($"'{dialog.GameName}' has been added successfully!", "")
                    {
                        Owner = Application.Current.MainWindow
                    };
                    successDialog.ShowDialog();
                }
            }
            catch (Exception ex)
            {
                // Catches anything not handled above, including exceptions thrown by the dialogs
                // themselves.
                var errorDialog = new InfoDialog("Unexpected Error", 
                    $"An error occurred while adding the game: {ex.Message}\n\n" +
                    $"Please try again or contact support if the problem persists.")
                {
                    Owner = Application.Current.MainWindow
                };
                errorDialog.ShowDialog();
            }
        }

        /// <summary>
        /// Blocked rules are disabled first, then every row's rule is deleted, the fixed one
        /// included, and InitializeGames rebuilds the list; that recreates the fixed rule disabled
        /// and reloads whatever custom rules the service still returns.
        /// </summary>
        private void ResetAll()
        {
            var resetDialog = new ResetConfirmDialog();
            resetDialog.Owner = Application.Current.MainWindow;
            var result = resetDialog.ShowDialog();
            
            if (result == true)
            {
                foreach (var game in Games)
                {
                    if (game.IsBlocked)
                    {
                        _firewallService.EnableRule(game.RuleName, false);
                    }
                }

                foreach (var game in Games)
                {
                    _firewallService.DeleteRule(game.RuleName);
                }

                Games.Clear();
                InitializeGames();
                MessageBox.Show(
                    "✓ All programs have been reset successfully!\n\n" +
                    "All custom games removed and blocking disabled.",
                    "Reset Complete",
                    MessageBoxButton.OK,
                    MessageBoxImage.Information);
            }
        }
    }
}
