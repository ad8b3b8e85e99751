/*
 * Holds the text and visibility bound by a message panel. OriginalText keeps the default "no
 * collection selected" message so callers can restore it after replacing Text. Text starts equal
 * to it, and both Text and Visible raise change notifications.
 */
using Pellenex.ValvaRo.Collections.Utilities;
using System.Windows;

namespace Pellenex.ValvaRo.Collections.Workflow.ViewModel
{
    public class MessagePanelViewModel : BindableObject
    {
        private string text;
        private Visibility visible;
        private string originalText;

        public MessagePanelViewModel()
        {
            OriginalText = "No collection file selected. Select a collection from the left hand list.";
            Text = OriginalText;
        }

        /// <summary>
        /// Only the constructor sets this, so it stays the default message whatever Text becomes.
        /// </summary>
        public string OriginalText
        {
            get { return originalText; }

            private set { originalText = value; }
        }


        public string Text
        {
            get { return text; }
            set
            {
                text = value;
                RaisePropertyChanged("Text");
            }
        }

        public Visibility Visible
        {
            get { return visible; }

            set
            {
                visible = value;
                RaisePropertyChanged("Visible");
            }
        }
    }
}
