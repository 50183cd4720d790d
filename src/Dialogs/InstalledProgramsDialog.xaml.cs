/*
 * Lists installed programs that expose an executable icon, so the user can pick one as a game. The
 * constructor reads uninstall entries from the machine key, its 32-bit node and the current-user
 * key. It keeps only entries whose DisplayIcon resolves to an existing .exe and binds them sorted
 * by name. A program found under more than one key appears once per key. Select exposes the chosen
 * row's path through SelectedProgramPath.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using Microsoft.Win32;

namespace ME_Game_Servers_Blocker.Dialogs
{
    public partial class InstalledProgramsDialog : Window
    {
        private const string UNINSTALL_KEY = @"Software\Microsoft\Windows\CurrentVersion\Uninstall";

        /// <summary>
        /// The Path of the selected row after Select; stays null when nothing is selected.
        /// </summary>
        public string SelectedProgramPath { get; private set; }

        public InstalledProgramsDialog()
        {
            InitializeComponent();

            var programs = new List<InstalledProgram>();
            AddPrograms(programs, Registry.LocalMachine, UNINSTALL_KEY, "HKLM");
            AddPrograms(programs, Registry.LocalMachine, @"Software\WOW6432Node\Microsoft\Windows\CurrentVersion\Uninstall", "HKLM (32-bit)");
            AddPrograms(programs, Registry.CurrentUser, UNINSTALL_KEY, "HKCU");
            // Sorting uses the default string comparer, so names are ordered by the current
            // culture.
            lstPrograms.ItemsSource = programs.OrderBy(program => program.Name).ToList();
        }

        /// <summary>
        /// Adds each entry whose DisplayIcon names an existing .exe; that exe becomes its Path.
        /// </summary>
        private void AddPrograms(List<InstalledProgram> programs, RegistryKey root, string keyPath, string source)
        {
            using (RegistryKey uninstallKey = root.OpenSubKey(keyPath))
            {
                // A missing uninstall key contributes no rows.
                if (uninstallKey == null) return;

                foreach (var subKeyName in uninstallKey.GetSubKeyNames())
                {
                    using (RegistryKey key = uninstallKey.OpenSubKey(subKeyName))
                    {
                        // A subkey that cannot be opened yields null through ?., and a non-string
                        // value fails the as-cast, so the blank check skips both cases.
                        var name = key?.GetValue("DisplayName") as string;
                        var displayIcon = key?.GetValue("DisplayIcon") as string;
                        if (string.IsNullOrWhiteSpace(name) || string.IsNullOrWhiteSpace(displayIcon)) continue;

                        // "C:\Game\game.exe",0 gives C:\Game\game.exe
                        string exePath = Regex.Replace(displayIcon.Trim(), @",\s*-?\d+$", "").Trim('"');
                        // Trim runs before the regex so a trailing icon index is matched at the
                        // very end, and quotes are stripped afterwards. For example,
                        // C:\App\app.exe, -1 becomes C:\App\app.exe. A DisplayIcon that points at
                        // a non-.exe file is dropped here.
                        if (!exePath.EndsWith(".exe", StringComparison.OrdinalIgnoreCase) || !File.Exists(exePath)) continue;

                        programs.Add(new InstalledProgram { Name = name, Path = exePath, Source = source, Icon = GetIcon(exePath) });
                    }
                }
            }
        }

        /// <summary>
        /// Returns null when the icon cannot be read, so the row shows without one.
        /// </summary>
        private ImageSource GetIcon(string exePath)
        {
            try
            {
                using (var icon = System.Drawing.Icon.ExtractAssociatedIcon(exePath))
                {
                    return Imaging.CreateBitmapSourceFromHIcon(icon.Handle, Int32Rect.Empty, BitmapSizeOptions.FromEmptyOptions());
                }
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Pressing Select with no row chosen still returns true, with SelectedProgramPath left
        /// null.
        /// </summary>
        private void SelectButton_Click(object sender, RoutedEventArgs e)
        {
            SelectedProgramPath = (lstPrograms.SelectedItem as InstalledProgram)?.Path;
            DialogResult = true;
            Close();
        }

        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
            Close();
        }
    }

    /// <summary>
    /// One list row; Source records which registry key the entry came from, and Icon may be null.
    /// </summary>
    public class InstalledProgram
    {
        public string Name { get; set; }
        public string Path { get; set; }
        public string Source { get; set; }
        public System.Windows.Media.ImageSource Icon { get; set; }
    }
}
