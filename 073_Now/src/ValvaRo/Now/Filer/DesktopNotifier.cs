/*
 * Shows Windows toast notifications for the filer. Show, ShowError and ShowGenericError all go
 * through ShowCore, which does nothing until Initialize has set a one-time flag. ShowCore cuts the
 * title to 512 characters and hands off to ShowToast. ShowToast puts the title in the first text
 * element and the body, split by SplitToastBodyLines into at most three lines, after it; error
 * toasts get the long duration. Any exception from building or showing the toast is logged rather
 * than thrown, so callers never see a failed notification.
 */
using Microsoft.Toolkit.Uwp.Notifications;
using System;
using System.Collections.Generic;

namespace ValvaRo.Now.Filer
{
    public static class DesktopNotifier
    {
        private static readonly object Gate = new object();
        private static bool _initialized;

        public static void Initialize()
        {
            lock (Gate)
            {
                // A second call returns here, so the initialization message is logged once per
                // process.
                if (_initialized)
                {
                    return;
                }

                _initialized = true;
                Util.Log("DesktopNotifier initialized (toast notifications; Windows 10+)");
            }
        }

        public static void Show(string title, string body)
        {
            ShowCore(title, body, isError: false);
        }

        public static void ShowError(string title, string body)
        {
            ShowCore(title, body, isError: true);
        }

        public static void ShowGenericError()
        {
            const string title = "Generic error";
            const string body = "An error was encountered." + "\n" + " If the issue persists please contact Support.";
            ShowCore(title, body, isError: true);
        }

        private static void ShowCore(string title, string body, bool isError)
        {
            // Calls made before Initialize are logged and dropped, not kept for later.
            if (!_initialized)
            {
                Util.Log("DesktopNotifier.Show called before Initialize");
                return;
            }

            const int maxLen = 512;
            var toastTitle = Truncate(title, maxLen);
            try
            {
                ShowToast(toastTitle, body ?? string.Empty, isError);
            }
            catch (Exception ex)
            {
                Util.LogException(isError ? "DesktopNotifier.ShowError" : "DesktopNotifier.Show", ex);
            }
        }

        private static void ShowToast(string title, string body, bool isError)
        {
            var toast = new ToastContentBuilder();
            if (isError)
            {
                toast.SetToastDuration(ToastDuration.Long);
            }

            toast.AddText(title);

            foreach (var line in SplitToastBodyLines(body))
            {
                toast.AddText(line);
            }

            toast.Show();
        }

        private static List<string> SplitToastBodyLines(string body, int maxLines = 3)
        {
            var rowlist = new List<string>();
            if (string.IsNullOrEmpty(body) || maxLines <= 0)
            {
                return rowlist;
            }

            foreach (var chunk in body.Split(new[] { "\r\n", "\n", "\r" }, StringSplitOptions.None))
            {
                var segment = chunk.Trim();
                if (segment.Length == 0)
                {
                    continue;
                }

                // Once three lines exist, each further non-empty segment is appended to the last
                // line after a space, and the result is cut back to 512 characters. Example: body
                // "a\nb\n\nc\nd" gives ["a", "b", "c d"]; the blank line is skipped.
                if (rowlist.Count >= maxLines)
                {
                    var last = rowlist.Count - 1;
                    rowlist[last] = Truncate($"{rowlist[last]} {segment}", 512);
                }
                else
                {
                    rowlist.Add(Truncate(segment, 512));
                }
            }

            return rowlist;
        }

        private static string Truncate(string value, int maxLength)
        {
            // Null and empty input both come back as an empty string; anything else keeps its
            // first maxLength characters.
            if (string.IsNullOrEmpty(value))
            {
                return string.Empty;
            }

            return value.Length <= maxLength ? value : value.Substring(0, maxLength);
        }
    }
}
