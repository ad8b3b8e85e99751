using System;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Input;
using Pellenex.Diagnostics;
using Pellenex.ValvaRo.ConsoleUI.Utilities;

namespace Pellenex.ValvaRo.ConsoleUI.ViewModels
{
    /// <summary>
    /// This is the Session Log viewmodel class.
    /// 
    /// This class is the extension of the NotifyChange class.
    /// </summary>
    public class SessionLogViewModel : NotifyChange
    {
        /// <summary>
        /// This is the static property for logger.
        /// </summary>
        static Logger logger = new Logger("SessionLog", new TimeSpan(0, 0, 2));

        /// <summary>
        /// List of session log items.
        /// </summary>
        static ObservableCollection<string> logItems = new ObservableCollection<string>();

        string sessionLogText;

        internal SessionLogViewModel()
        {
            // The setter always raises change notification, even when the text is unchanged.
            SessionLogText = "Session logging will be here....";
            // The logger is static, so every new view model writes another session marker and
            // profile to the same log.
            logger.Log("NEW SESSION", "_________________________________________________");
            logger.Profile();
        }

        public string SessionLogText
        {
            get
            {
                return sessionLogText;
            }

            set
            {
                sessionLogText = value;
                OnPropertyChanged("SessionLogText");
            }
        }

        /// <summary>
        /// Gets the session log copy to clipboard.
        /// </summary>
        public ICommand CopyToClipboardCommand
        {
            get
            {
                return new RelayCommand<object>(CopyToClipBoard);
            }
        }

        /// <summary>
        /// Gets the log items.
        /// </summary>
        /// <value>The log items.</value>
        public ObservableCollection<string> LogItems
        {
            get
            {
                return logItems;
            }
        }

        /// <summary>
        /// This method is used to log the messages. 
        /// </summary>
        /// <param name="line">This is the line item for logging.</param>
        public static void Log(string line)
        {
            // Static, so it can be called without an instance. The line goes both to the logger
            // and to the shared list bound through LogItems.
            logger.Log("Log", line);
            logItems.Add(line);
        }

        /// <summary>
        /// This method will copy the text to clipboard.
        /// </summary>
        /// <param name="paramater">Input parameter void</param>
        void CopyToClipBoard(object paramater)
        {
            string textToCopy = string.Empty;
            // Each line gets a trailing CRLF. For example, items "a" and "b" give "a\r\nb\r\n".
            foreach (var selectedLine in logItems)
            {
                textToCopy += selectedLine + "\r\n";
            }

            // With no items, or only blank ones, the clipboard is left as it was.
            if (!string.IsNullOrWhiteSpace(textToCopy))
            {
                Clipboard.Clear();
                Clipboard.SetText(textToCopy);
            }
        }
    }
}
