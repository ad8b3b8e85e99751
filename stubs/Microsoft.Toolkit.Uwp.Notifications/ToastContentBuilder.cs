// Stands in for the Windows Community Toolkit's toast builder (Microsoft.Toolkit.Uwp.Notifications). With no
// Windows notification centre here, Show writes the toast to standard output, one line, its texts joined by " | ".
using System;
using System.Collections.Generic;

namespace Microsoft.Toolkit.Uwp.Notifications
{
    public enum ToastDuration
    {
        Short,
        Long,
    }

    public class ToastContentBuilder
    {
        private readonly List<string> texts = new List<string>();
        private ToastDuration duration = ToastDuration.Short;

        public ToastContentBuilder SetToastDuration(ToastDuration duration)
        {
            this.duration = duration;
            return this;
        }

        public ToastContentBuilder AddText(string text)
        {
            texts.Add(text);
            return this;
        }

        public void Show()
        {
            Console.WriteLine("[toast" + (duration == ToastDuration.Long ? ", long" : string.Empty) + "] " + string.Join(" | ", texts));
        }
    }
}
