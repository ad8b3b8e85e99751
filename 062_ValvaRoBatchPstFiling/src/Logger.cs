using System;
using System.Globalization;
using System.Text;
using Pellenex.Wpf;

namespace ValvaRo.BatchPstFiling
{
    /// <summary>
    /// The filing log as text in memory; the window shows it as it grows. Lines may come from the
    /// filing thread, so appends and reads take a lock on the buffer.
    /// </summary>
    public class Logger : BindableObject
    {
        private readonly StringBuilder contents = new StringBuilder();

        public string Contents
        {
            get
            {
                lock (this.contents)
                {
                    return this.contents.ToString();
                }
            }
        }

        public void WriteLine(string value)
        {
            string line = String.Format(CultureInfo.InvariantCulture, "{0}{1}", value, Environment.NewLine);
            lock (this.contents)
            {
                this.contents.Append(line);
            }

            RaisePropertyChanged("Contents");
        }
    }
}
