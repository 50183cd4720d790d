/*
 * Edits an existing game entry: the constructor preloads the three text boxes, and the public
 * properties are filled only when Save passes validation. Browsing for an exe or an image writes
 * into the CustomIcons folder under local application data, the same way the add dialog does.
 * Unlike that dialog, a newly picked exe is not checked for existence. A failed icon extraction
 * also keeps the current icon rather than switching to the default.
 */
using System;
using System.Windows;
using Microsoft.Win32;

namespace ME_Game_Servers_Blocker.Dialogs
{
    public partial class EditGameDialog : Window
    {
        /// <summary>
        /// Stay null unless SaveButton_Click completes, so read them only after ShowDialog returns
        /// true.
        /// </summary>
        public string GameName { get; private set; }
        public string GamePath { get; private set; }
        public string IconPath { get; private set; }

        public EditGameDialog(string currentName, string currentPath, string currentIcon)
        {
            InitializeComponent();

            txtGameName.Text = currentName;
            txtGamePath.Text = currentPath;
            txtIconPath.Text = currentIcon;
        }

        private void BrowseButton_Click(object sender, RoutedEventArgs e)
        {
            Microsoft.Win32.OpenFileDialog dialog = new Microsoft.Win32.OpenFileDialog
            {
                Filter = "Executable Files (*.exe)|*.exe",
                Title = "Select Game Executable"
            };

            if (dialog.ShowDialog() == true)
            {
                // A new executable always replaces the path, but the icon box changes only when
                // extraction produced a file. Otherwise the previous icon stays paired with the
                // new exe.
                txtGamePath.Text = dialog.FileName;

                // Extract icon automatically
                string extractedIcon = ExtractIconFromExe(dialog.FileName);
                if (!string.IsNullOrEmpty(extractedIcon))
                {
                    txtIconPath.Text = extractedIcon;
                }
            }
        }

        /// <summary>
        /// Saves the exe's associated icon as &lt;guid&gt;_&lt;exe name&gt;.png in CustomIcons and
        /// returns that path. It returns null if the icon is null or any step throws.
        /// </summary>
        private string ExtractIconFromExe(string exePath)
        {
            try
            {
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
                // Falls back to the picked file's own path when copying fails, so the entry then
                // depends on that file staying where it is.
                txtIconPath.Text = copiedIcon ?? dialog.FileName;
            }
        }

        /// <summary>
        /// Copies an image into CustomIcons under a GUID-prefixed name and returns the new path, or
        /// null on any exception.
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
                // With C:\Pics\logo.ico the copy is named <guid>_logo.ico, so picking the same
                // file twice creates two separate copies.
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
        /// Uses the same rules as adding: a blank name or path blocks saving, values are stored
        /// untrimmed, and a blank icon maps to the default icon path.
        /// </summary>
        private void SaveButton_Click(object sender, RoutedEventArgs e)
        {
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
            IconPath = string.IsNullOrWhiteSpace(txtIconPath.Text) ? "/icons/Default_icon.png" : txtIconPath.Text;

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
