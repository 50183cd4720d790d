/*
 * Fetches a remote JSON notification shortly after startup and parses it with regular expressions
 * rather than a JSON library. It shows the notification in a modal dialog only when its id is
 * higher than the last id stored under the current user's registry key.
 * CheckForNotificationOnStartup drives the sequence: delay, download, parse, compare with the
 * stored id, show, then save the id. Every step swallows exceptions and reports failure as null or
 * 0, so a network, parse or registry error simply means no dialog appears.
 */
using ME_Game_Servers_Blocker.Models;
using System;
using System.Net;
using System.Text;
using System.Threading.Tasks;
using System.Windows;
using System.Text.RegularExpressions;
using ME_Game_Servers_Blocker.Dialogs;
using Microsoft.Win32;

namespace ME_Game_Servers_Blocker.Services
{
    /// <summary>
    /// نظام الإشعارات
    /// </summary>
    public class NotificationService
    {
        private const string NOTIFICATION_URL = "https://updates.example/update/notification.json";
        private const string REGISTRY_KEY = @"Software\ME_Game_Servers_Blocker";
        /// <summary>
        /// Registry value name holding the id of the last notification shown.
        /// </summary>
        private const string LAST_NOTIFICATION_ID = "LastNotificationId";

        /// <summary>
        /// فحص وجود إشعارات جديدة
        /// </summary>
        public async void CheckForNotificationOnStartup()
        {
            // The method is async void, so an uncaught exception would not reach the caller; this
            // catch keeps any failure silent.
            try
            {
                // انتظار قليل قبل الفحص
                await Task.Delay(1500);

                var notification = await DownloadNotificationAsync();

                if (notification != null && notification.Show)
                {
                    // The stored id defaults to 0, so any positive id shows on first run. For
                    // example, with 4 stored, a fetched id of 5 is shown and saved, while a
                    // fetched id of 4 is skipped.
                    var lastId = GetLastNotificationId();
                    if (notification.Id > lastId)
                    {
                        ShowNotification(notification);
                        // Saved only after ShowNotification returns, which happens once the modal
                        // dialog has been closed.
                        SaveLastNotificationId(notification.Id);
                    }
                }
            }
            catch { }
        }

        /// <summary>
        /// تحميل الإشعار
        /// </summary>
        private async Task<NotificationData> DownloadNotificationAsync()
        {
            try
            {
                using (var client = new WebClient())
                {
                    client.Headers.Add("user-agent", "ME Game Servers Blocker v2.2.0");
                    
                    // تعيين الترميز لـ UTF-8
                    client.Encoding = Encoding.UTF8;
                    
                    // تحميل كنص عادي
                    var json = await client.DownloadStringTaskAsync(NOTIFICATION_URL);
                    
                    // معالجة خاصة للنصوص العربية
                    return ParseNotification(json);
                }
            }
            catch
            {
                // A download failure becomes null, which the caller treats as no notification.
                return null;
            }
        }

        /// <summary>
        /// تحليل الإشعار يدوياً مع معالجة صحيحة لـ UTF-8
        /// </summary>
        private NotificationData ParseNotification(string json)
        {
            try
            {
                var notification = new NotificationData();
                
                // إزالة أي BOM أو أحرف غير مرئية
                json = Regex.Replace(json, @"[\x00-\x1F\x7F-\x9F]", "");
                
                // استخراج الحقول
                var showMatch = Regex.Match(json, @"""show"":\s*(true|false)", RegexOptions.IgnoreCase);
                // Without a show field, Show keeps its NotificationData default.
                if (showMatch.Success)
                    notification.Show = showMatch.Groups[1].Value.ToLower() == "true";

                // Returns with the other fields unset; the caller checks Show, so this object is
                // never displayed.
                if (!notification.Show)
                    return notification;

                // An id with more digits than an int holds makes int.Parse throw, and the catch
                // below turns the whole parse into null.
                var idMatch = Regex.Match(json, @"""id"":\s*(\d+)");
                if (idMatch.Success)
                    notification.Id = int.Parse(idMatch.Groups[1].Value);

                // تحسين استخراج العنوان والرسالة لمعالجة النصوص العربية
                var titleMatch = Regex.Match(json, @"""title"":\s*""((?:[^""\\]|\\.)+)""", RegexOptions.Multiline);
                if (titleMatch.Success)
                {
                    var title = titleMatch.Groups[1].Value;
                    // إزالة escape sequences
                    title = Regex.Unescape(title);
                    notification.Title = DecodeUnicodeString(title);
                }

                // استخراج الرسالة - تحسين للنصوص متعددة الأسطر
                var messageMatch = Regex.Match(json, @"""message"":\s*""((?:[^""\\]|\\.)*)""", 
                    RegexOptions.Multiline | RegexOptions.Singleline);
                if (messageMatch.Success)
                {
                    var message = messageMatch.Groups[1].Value;
                    // معالجة newlines
                    message = message.Replace("\\r\\n", "\n");
                    message = message.Replace("\\n", "\n");
                    message = message.Replace("\\r", "\n");
                    // إزالة escape sequences
                    message = Regex.Unescape(message);
                    notification.Message = DecodeUnicodeString(message);
                }

                // No escape handling here: the first quote ends the type.
                var typeMatch = Regex.Match(json, @"""type"":\s*""([^""]+)""");
                if (typeMatch.Success)
                    notification.Type = typeMatch.Groups[1].Value;

                return notification;
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// تحويل النصوص من Unicode escape sequences
        /// </summary>
        private string DecodeUnicodeString(string input)
        {
            try
            {
                if (string.IsNullOrEmpty(input))
                    return input;

                // محاولة تحويل النص إلى UTF-8 بشكل صحيح
                byte[] bytes = Encoding.GetEncoding("ISO-8859-1").GetBytes(input);
                string result = Encoding.UTF8.GetString(bytes);
                
                // التحقق من صحة النص
                if (result.Contains("�") || result.Contains("?"))
                    return input; // إرجاع النص الأصلي إذا فشل التحويل
                
                return result;
            }
            catch
            {
                return input;
            }
        }

        /// <summary>
        /// عرض الإشعار
        /// </summary>
        private void ShowNotification(NotificationData notification)
        {
            // Runs the dialog on the UI thread and does not return until the modal dialog closes.
            Application.Current.Dispatcher.Invoke(() =>
            {
                var dialog = new NotificationDialog(notification.Title, notification.Message, notification.Type);
                dialog.Owner = Application.Current.MainWindow;
                dialog.ShowDialog();
            });
        }

        /// <summary>
        /// قراءة آخر معرف إشعار
        /// </summary>
        private int GetLastNotificationId()
        {
            try
            {
                // Opens the key read-only; a missing key yields null, and the method returns 0.
                using (RegistryKey key = Registry.CurrentUser.OpenSubKey(REGISTRY_KEY))
                {
                    if (key != null)
                    {
                        var value = key.GetValue(LAST_NOTIFICATION_ID);
                        if (value != null)
                        {
                            // A non-numeric stored value throws here and falls through to 0, so
                            // the notification would show again.
                            return Convert.ToInt32(value);
                        }
                    }
                }
            }
            catch { }

            return 0;
        }

        /// <summary>
        /// حفظ آخر معرف إشعار
        /// </summary>
        private void SaveLastNotificationId(int id)
        {
            try
            {
                // Opens the key for writing, or creates it; the int is stored as a DWORD. Failures
                // are swallowed, so the same notification would appear on the next start.
                using (RegistryKey key = Registry.CurrentUser.CreateSubKey(REGISTRY_KEY))
                {
                    if (key != null)
                    {
                        key.SetValue(LAST_NOTIFICATION_ID, id);
                    }
                }
            }
            catch { }
        }
    }
}
