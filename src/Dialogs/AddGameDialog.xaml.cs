/*
 * Collects a game's name, executable path and icon path, and exposes them as properties once Add
 * succeeds. The executable comes from a file picker or from InstalledProgramsDialog. Both routes
 * go through SetGamePath, which fills the path box and tries to save the exe's associated icon as
 * a PNG in a CustomIcons folder under local application data. A picked image is instead copied
 * into that folder under a GUID-prefixed name. The text boxes hold the working state, and the
 * public properties stay null until AddButton_Click validates and copies them, so callers should
 * read them only after ShowDialog returns true.
 */
using Microsoft.Win32;
using System;
using System.IO;
using System.Windows;
using System.Windows.Controls;

namespace ME_Game_Servers_Blocker.Dialogs
{
    public partial class AddGameDialog : Window
    {
        /// <summary>
        /// Set only by AddButton_Click, so these stay null when the dialog is cancelled or closed
        /// any other way.
        /// </summary>
        public string GameName { get; private set; }
        public string GamePath { get; private set; }
        public string IconPath { get; private set; }

        public AddGameDialog()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Picks an .exe with the system file dialog; a cancelled picker leaves every box
        /// untouched.
        /// </summary>
        private void BrowseButton_Click(object sender, RoutedEventArgs e)
        {
            Microsoft.Win32.OpenFileDialog dialog = new Microsoft.Win32.OpenFileDialog
            {
                Filter = "Executable Files (*.exe)|*.exe",
                Title = "Select Game Executable"
            };

            if (dialog.ShowDialog() == true)
            {
                // ✅ التحقق من أن الملف موجود فعلاً
                if (!System.IO.File.Exists(dialog.FileName))
                {
                    // Returns before SetGamePath, so a missing file never reaches the path box or
                    // icon extraction.
                    MessageBox.Show("The selected file does not exist or cannot be accessed.",
                                  "Invalid File",
                                  MessageBoxButton.OK,
                                  MessageBoxImage.Warning);
                    return;
                }

                SetGamePath(dialog.FileName);
            }
        }

        /// <summary>
        /// Opens the installed-programs list as an owned modal window. Its Select button can report
        /// true with a null path when no row is chosen, and the whitespace check below filters that
        /// out.
        /// </summary>
        private void BrowseInstalledButton_Click(object sender, RoutedEventArgs e)
        {
            var dialog = new InstalledProgramsDialog
            {
                Owner = this
            };

            if (dialog.ShowDialog() == true && !string.IsNullOrWhiteSpace(dialog.SelectedProgramPath))
            {
                SetGamePath(dialog.SelectedProgramPath);
            }
        }

        /// <summary>
        /// Writes the path, then always replaces the icon box with either the extracted PNG path or
        /// the default icon path. Any custom icon chosen earlier is dropped whenever a new
        /// executable is set.
        /// </summary>
        private void SetGamePath(string exePath)
        {
            txtGamePath.Text = exePath;

            // Extract icon automatically
            try
            {
                string extractedIcon = ExtractIconFromExe(exePath);
                if (!string.IsNullOrEmpty(extractedIcon))
                {
                    txtIconPath.Text = extractedIcon;
                }
                else
                {
                    // إذا ما قدر يستخرج الأيقونة، حط الافتراضية
                    txtIconPath.Text = "/icons/Default_icon.png";
                }
            }
            catch
            {
                // إذا فشل الاستخراج، حط الأيقونة الافتراضية
                txtIconPath.Text = "/icons/Default_icon.png";
            }
        }

        /// <summary>
        /// Returns the saved PNG's full path, or null when the icon is null or any step throws.
        /// </summary>
        private string ExtractIconFromExe(string exePath)
        {
            try
            {
                // Disposed at method exit, after the bitmap copy below has been saved.
                using var icon = System.Drawing.Icon.ExtractAssociatedIcon(exePath);
                if (icon == null) return null;

                string appDataDir = System.IO.Path.Combine(
                    Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
                    "ME_Game_Servers_Blocker",
                    "CustomIcons");

                if (!System.IO.Directory.Exists(appDataDir))
                {
                    System.IO.Directory.CreateDirectory(appDataDir);
                }

                // For C:\Games\Foo.exe this gives <guid>_Foo.png, so each call writes a new file
                // and never overwrites an earlier icon.
                string fileName = System.IO.Path.GetFileNameWithoutExtension(exePath);
                string iconFileName = $"{Guid.NewGuid()}_{fileName}.png";
                string iconPath = System.IO.Path.Combine(appDataDir, iconFileName);

                // Convert to bitmap and save
                using (var bitmap = icon.ToBitmap())
                {
                    bitmap.Save(iconPath, System.Drawing.Imaging.ImageFormat.Png);
                }

                return iconPath;
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Replaces the icon with a picked image; a cancelled picker keeps the current icon box.
        /// </summary>
        private void BrowseIconButton_Click(object sender, RoutedEventArgs e)
        {
            Microsoft.Win32.OpenFileDialog dialog = new Microsoft.Win32.OpenFileDialog
            {
                Filter = "Image Files (*.png;*.jpg;*.ico)|*.png;*.jpg;*.ico",
                Title = "Select Game Icon"
            };

            if (dialog.ShowDialog() == true)
            {
                // نسخ الأيقونة إلى AppData
                string copiedIcon = CopyIconToAppData(dialog.FileName);
                txtIconPath.Text = copiedIcon ?? dialog.FileName; // إذا فشل النسخ، نستخدم المسار الأصلي
            }
        }

        /// <summary>
        /// Copies sourcePath into CustomIcons and returns the copy's path. It returns null on any
        /// exception, and the caller then falls back to the original location.
        /// </summary>
        private string CopyIconToAppData(string sourcePath)
        {
            try
            {
                // إنشاء مجلد في AppData
                string appDataDir = System.IO.Path.Combine(
                    Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
                    "ME_Game_Servers_Blocker",
                    "CustomIcons");

                if (!System.IO.Directory.Exists(appDataDir))
                {
                    System.IO.Directory.CreateDirectory(appDataDir);
                }

                // إنشاء اسم فريد للملف
                string fileName = System.IO.Path.GetFileName(sourcePath);
                // Keeps the original extension: C:\Pics\logo.jpg becomes <guid>_logo.jpg, unlike
                // extracted icons, which always end in .png.
                string uniqueFileName = $"{Guid.NewGuid()}_{fileName}";
                string destPath = System.IO.Path.Combine(appDataDir, uniqueFileName);

                // نسخ الملف
                System.IO.File.Copy(sourcePath, destPath, true);

                return destPath;
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Only a blank name or a blank path blocks closing. The text is stored untrimmed, and the
        /// path is not rechecked for existence here.
        /// </summary>
        private void AddButton_Click(object sender, RoutedEventArgs e)
        {
            // Validation
            if (string.IsNullOrWhiteSpace(txtGameName.Text))
            {
                MessageBox.Show("Please enter a game name.", "Validation Error",
                              MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }

            if (string.IsNullOrWhiteSpace(txtGamePath.Text))
            {
                MessageBox.Show("Please select a game executable.", "Validation Error",
                              MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }

            GameName = txtGameName.Text;
            GamePath = txtGamePath.Text;
            // A blank icon box falls back to the same default path that SetGamePath uses.
            IconPath = string.IsNullOrWhiteSpace(txtIconPath.Text) ? "/icons/Default_icon.png" : txtIconPath.Text;

            // A true DialogResult makes the caller's ShowDialog return true, which signals that
            // the properties are filled.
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
