using System;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Windows.Input;

using Pellenex.ValvaRo.Preferences.Enums;
using Pellenex.ValvaRo.Preferences.IO;
using Pellenex.ValvaRo.Preferences.Logger;
using Pellenex.ValvaRo.Preferences.Properties;
using static Pellenex.ValvaRo.Preferences.Model.Communicator;

namespace Pellenex.ValvaRo.Preferences.Model
{
    /// <summary>
    /// Builds a file name or review stamp pattern from %Name% tokens and fixed text for one pattern
    /// page. Fixed text is asked for in the FixedText window, under the "{Message}_{page}" keys.
    /// </summary>
    public class NamingPatternFabricatorModel : NotifyChange
    {
        private const string FixedTextPatternId = "%FixedText%";

        /// <summary>
        /// Fixed text becomes part of a file name, so characters a file name cannot hold, and the
        /// token delimiter, are refused.
        /// </summary>
        private const string IllegalCharacters = "\\/:*?\"<>|%";

        private readonly PatternPage page;
        private ConfigKeyValuePair pattern;
        private FormatItem selectedFormatItem;

        public NamingPatternFabricatorModel(PatternPage page)
        {
            this.page = page;
            this.FormatItems = GetFormatItems(page);
            this.Help = new Help(GetHelpPage(page));
            this.LoadSettings();

            PreferenceCommunicator.Register(NotifyColleaguesKey(MediatorMessage.AddEnteredFixedText), this.AddFixedText);
        }

        public void LoadSettings()
        {
            PreferencesLogger.Instance.Log(string.Format(CultureInfo.InvariantCulture, "Loading NamingPatternFabricatorModel Settings for {0}", this.page), string.Empty, Diagnostics.ReportLevelType.Debug);
            this.Pattern = GetPattern(this.page);
        }

        public ObservableCollection<FormatItem> FormatItems { get; private set; }

        public Help Help { get; private set; }

        public string PageHeader
        {
            get { return Resources.ResourceManager.GetString(this.page + "PageHeader", Resources.Culture); }
        }

        public string PageHeaderNote
        {
            get { return Resources.ResourceManager.GetString(this.page + "PageHeaderNote", Resources.Culture); }
        }

        public ConfigKeyValuePair Pattern
        {
            get { return this.pattern; }
            set
            {
                if (this.pattern != value)
                {
                    this.pattern = value;
                    this.OnPropertyChanged("Pattern");
                    this.OnPropertyChanged("Preview");
                }
            }
        }

        public FormatItem SelectedFormatItem
        {
            get { return this.selectedFormatItem; }
            set
            {
                if (this.selectedFormatItem != value)
                {
                    this.selectedFormatItem = value;
                    this.OnPropertyChanged("SelectedFormatItem");
                }
            }
        }

        /// <summary>
        /// The pattern with every token replaced by its sample value.
        /// </summary>
        public string Preview
        {
            get
            {
                string preview = this.Pattern == null ? string.Empty : this.Pattern.Value ?? string.Empty;
                foreach (FormatItem item in this.FormatItems)
                {
                    preview = preview.Replace(item.PatternId, item.DefaultValue);
                }

                return preview;
            }
        }

        /// <summary>
        /// Appends the selected token; the fixed-text item asks for its text first.
        /// </summary>
        public ICommand AddCommand => new RelayCommand<object>(para => this.AddItem(this.SelectedFormatItem), para => this.SelectedFormatItem != null && this.Pattern.IsEnabled);

        public ICommand ClearCommand => new RelayCommand<object>(para => this.SetPattern(string.Empty), para => this.Pattern.IsEnabled);

        public void AddItem(FormatItem item)
        {
            if (item == null)
            {
                return;
            }

            if (item.PatternId == FixedTextPatternId)
            {
                PreferenceCommunicator.NotifyColleagues(NotifyColleaguesKey(MediatorMessage.ShowFixedTextWindow), new FixedTextWindowCaller(this.page.ToString(), string.Empty, IllegalCharacters, false));
            }
            else
            {
                this.SetPattern(this.Pattern.Value + item.PatternId);
            }
        }

        private void AddFixedText(object text)
        {
            this.SetPattern(this.Pattern.Value + Convert.ToString(text, CultureInfo.InvariantCulture));
        }

        private void SetPattern(string value)
        {
            this.Pattern.Value = value;
            this.OnPropertyChanged("Preview");
        }

        private string NotifyColleaguesKey(MediatorMessage message)
        {
            return string.Format(CultureInfo.InvariantCulture, "{0}_{1}", message, this.page);
        }

        private static ConfigKeyValuePair GetPattern(PatternPage page)
        {
            switch (page)
            {
                case PatternPage.Review:
                    return FinalData.ReviewStampPattern;
                case PatternPage.Attachments:
                    return FinalData.AttFileNamePattern;
                case PatternPage.ReceivedMessages:
                    return FinalData.ReceivedFileNamePattern;
                case PatternPage.SentMessages:
                    return FinalData.SentFileNamePattern;
                case PatternPage.CalendarItems:
                    return FinalData.CalendarFileNamePattern;
                default:
                    return null;
            }
        }

        private static ObservableCollection<FormatItem> GetFormatItems(PatternPage page)
        {
            switch (page)
            {
                case PatternPage.Review:
                    return FormatItemsDefaultData.ReviewedFormatItems;
                case PatternPage.Attachments:
                    return FormatItemsDefaultData.FilingAttachmentItems;
                case PatternPage.CalendarItems:
                    return FormatItemsDefaultData.FilingCalendarItems;
                default:
                    return FormatItemsDefaultData.FilingMessageItems;
            }
        }

        private static HelpPage GetHelpPage(PatternPage page)
        {
            switch (page)
            {
                case PatternPage.Attachments:
                    return HelpPage.FileNameAttachments;
                case PatternPage.ReceivedMessages:
                    return HelpPage.FileNameReceivedMessages;
                case PatternPage.SentMessages:
                    return HelpPage.FileNameSentMessages;
                case PatternPage.CalendarItems:
                    return HelpPage.FileNameCalendarItems;
                default:
                    return HelpPage.AdvancedReview;
            }
        }
    }
}
