/*
 * Shows a titled notification with an emoji picked from the type string, after switching the
 * current thread to an Arabic culture and repairing text that looks mis-decoded.
 */
using System;
using System.Windows;
using System.Globalization;
using System.Threading;

namespace ME_Game_Servers_Blocker.Dialogs
{
    public partial class NotificationDialog : Window
    {
        public NotificationDialog(string title, string message, string type = "info")
        {
            // تعيين الثقافة العربية
            Thread.CurrentThread.CurrentUICulture = new CultureInfo("ar-SA");
            // These assignments change the culture of the whole calling thread, and the change
            // persists after the dialog closes, affecting later formatting on that thread.
            Thread.CurrentThread.CurrentCulture = new CultureInfo("ar-SA");

            InitializeComponent();

            // إصلاح النصوص العربية
            TitleText.Text = FixArabicText(title);
            MessageText.Text = FixArabicText(message);

            // تحديد الأيقونة حسب النوع
            switch (type.ToLower())
            {
                // Matching goes through ToLower, so "Warning" and "warning" behave alike, and any
                // unrecognised type gets the info icon.
                case "warning":
                    IconText.Text = "⚠️";
                    break;
                case "success":
                    IconText.Text = "✅";
                    break;
                case "error":
                    IconText.Text = "❌";
                    break;
                case "info":
                default:
                    IconText.Text = "📢";
                    break;
            }
        }

        /// <summary>
        /// Returns null or empty input unchanged. When any of four marker characters appears, it
        /// re-encodes the string with code page 1256 and reads those bytes back as UTF-8. If that
        /// throws, the original string is returned.
        /// </summary>
        private string FixArabicText(string input)
        {
            if (string.IsNullOrEmpty(input))
                return input;

            try
            {
                // إذا النص يحتوي على علامات Mojibake
                if (input.Contains("Ø") || input.Contains("Ù") ||
                    input.Contains("Ú") || input.Contains("Û"))
                {
                    byte[] bytes = System.Text.Encoding.GetEncoding(1256).GetBytes(input);
                    return System.Text.Encoding.UTF8.GetString(bytes);
                }

                return input;
            }
            catch
            {
                return input;
            }
        }

        /// <summary>
        /// Both buttons only close the window, so ShowDialog returns false either way.
        /// </summary>
        private void OkButton_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void CloseButton_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
