/*
 * Builds the default lists of formatting tokens offered for reviewed items and for filed
 * attachments, messages and calendar items. Each entry pairs a label from Resources with a
 * percent-delimited token and a sample value. Every public property calls a private generator on
 * each read, so callers get a new collection and a new log entry every time. The date and time
 * samples therefore reflect the clock at that read. The reviewed list and the three filing lists
 * share the fixed-text entry and the private clock properties, which turn the current local time
 * into sample strings.
 */
using System;
using System.Collections.ObjectModel;
using System.Globalization;

namespace Pellenex.ValvaRo.Preferences.Model
{
    using Pellenex.ValvaRo.Preferences.Logger;
    using Pellenex.ValvaRo.Preferences.Properties;

    public static class FormatItemsDefaultData
    {
        /// <summary>
        /// Ten entries, rebuilt on every get, so changes a caller makes to the returned collection
        /// do not carry into the next read.
        /// </summary>
        public static ObservableCollection<FormatItem> ReviewedFormatItems
        {
            get { return GenerateReviewedItems(); }
        }

        /// <summary>
        /// Attachment variant: the first entry is the attachment name instead of the sequential
        /// number, and no meeting entries are added.
        /// </summary>
        public static ObservableCollection<FormatItem> FilingAttachmentItems
        {
            get { return GenerateFilingItems(true, false); }
        }

        /// <summary>
        /// Message variant with neither flag set: 31 entries, starting with the sequential number.
        /// </summary>
        public static ObservableCollection<FormatItem> FilingMessageItems
        {
            get { return GenerateFilingItems(false, false); }
        }

        /// <summary>
        /// Calendar variant: the 31 message entries plus 15 meeting start, end and location
        /// entries, 46 in all.
        /// </summary>
        public static ObservableCollection<FormatItem> FilingCalendarItems
        {
            get { return GenerateFilingItems(false, true); }
        }

        /// <summary>
        /// The order of these Add calls is the order the collection exposes, so reordering them
        /// reorders the list a bound view shows. Two entries use fixed sample names and initials,
        /// seven use the clock, and the fixed-text entry has an empty sample.
        /// </summary>
        private static ObservableCollection<FormatItem> GenerateReviewedItems()
        {
            PreferencesLogger.Instance.Log("Generating Reviewed Items", string.Empty, Diagnostics.ReportLevelType.Normal);

            ObservableCollection<FormatItem> items = new ObservableCollection<FormatItem>();
            items.Add(new FormatItem(Resources.PR_ReviewersName, "%ReviewerName%", "David Brent", false));
            items.Add(new FormatItem(Resources.PR_ReviewersInitial, "%ReviewerInitial%", "DB", false));
            // Each clock property reads DateTime.Now on its own, so the day, month, year, hour,
            // minute and second samples are taken at slightly different instants within one call.
            items.Add(new FormatItem(Resources.PR_ReviewedDay, "%Reviewed_d%", GetDayOfCurrentDateTime, false));
            items.Add(new FormatItem(Resources.PR_ReviewedMonth, "%Reviewed_m%", GetMonthOfCurrentDateTime, false));
            items.Add(new FormatItem(Resources.PR_ReviewedYear_YY, "%Reviewed_y%", GetYearsLastTwoDigitsOfCurrentDateTime, false));
            items.Add(new FormatItem(Resources.PR_ReviewedYear_YYYY, "%Reviewed_Y%", GetYearOfCurrentDateTime, false));
            items.Add(new FormatItem(Resources.PR_ReviewedHours, "%Reviewed_H%", GetHourOfCurrentDateTime, false));
            items.Add(new FormatItem(Resources.PR_ReviewedMinutes, "%Reviewed_M%", GetMinutesOfCurrentDateTime, false));
            items.Add(new FormatItem(Resources.PR_ReviewedSeconds, "%Reviewed_S%", GetSecondsOfCurrentDateTime, false));
            items.Add(new FormatItem(Resources.PO_Fixedtext, "%FixedText%", string.Empty, false));

            return items;
        }

        /// <summary>
        /// Pads the local day of month to two digits with invariant digits, so day 5 gives "05" and
        /// day 23 stays "23".
        /// </summary>
        private static string GetDayOfCurrentDateTime
        {
            get
            {
                return DateTime.Now.Day.ToString("d2", CultureInfo.InvariantCulture);
            }
        }

        /// <summary>
        /// Same two-digit padding for the month: month 3 gives "03".
        /// </summary>
        private static string GetMonthOfCurrentDateTime
        {
            get
            {
                return DateTime.Now.Month.ToString("d2", CultureInfo.InvariantCulture);
            }
        }

        /// <summary>
        /// Hour on the 24-hour clock, padded: 9 in the morning gives "09", 9 in the evening gives
        /// "21".
        /// </summary>
        private static string GetHourOfCurrentDateTime
        {
            get
            {
                return DateTime.Now.Hour.ToString("d2", CultureInfo.InvariantCulture);
            }
        }

        /// <summary>
        /// Minute padded to two digits: minute 7 gives "07".
        /// </summary>
        private static string GetMinutesOfCurrentDateTime
        {
            get
            {
                return DateTime.Now.Minute.ToString("d2", CultureInfo.InvariantCulture);
            }
        }

        /// <summary>
        /// Second padded to two digits: second 0 gives "00".
        /// </summary>
        private static string GetSecondsOfCurrentDateTime
        {
            get
            {
                return DateTime.Now.Second.ToString("d2", CultureInfo.InvariantCulture);
            }
        }

        /// <summary>
        /// Full year with no padding, formatted with invariant culture so the digits do not depend
        /// on the user's locale.
        /// </summary>
        private static string GetYearOfCurrentDateTime
        {
            get
            {
                return DateTime.Now.Year.ToString(CultureInfo.InvariantCulture);
            }
        }

        /// <summary>
        /// The "yy" custom format keeps the last two digits of the year with a leading zero, so a
        /// year ending in 05 gives "05", not "5".
        /// </summary>
        private static string GetYearsLastTwoDigitsOfCurrentDateTime
        {
            get
            {
                return DateTime.Now.ToString("yy", CultureInfo.InvariantCulture);
            }
        }

        /// <summary>
        /// isAttachment decides only the first entry and the wording of the log line;
        /// isCalendarItem only appends the meeting block at the end. The 30 entries after the first
        /// are the same for every variant, so an edit there changes all three filing lists.
        /// </summary>
        private static ObservableCollection<FormatItem> GenerateFilingItems(bool isAttachment, bool isCalendarItem)
        {
            // The log text depends only on isAttachment, so the calendar variant logs the same
            // message as the message variant.
            PreferencesLogger.Instance.Log(string.Format(CultureInfo.InvariantCulture, "Generating {0} Filing Items", isAttachment ? "Attachment" : "Sent or Received Message"), string.Empty, Diagnostics.ReportLevelType.Normal);

            ObservableCollection<FormatItem> items = new ObservableCollection<FormatItem>();

            // The first slot holds the token that identifies the item: an attachment name sample
            // for attachments, a numeric sample for messages and calendar items.
            FormatItem uniqueNumberFormattingItem = isAttachment ?
                                                     new FormatItem(Resources.PA_AttachmentName, "%AttName%", "Meeting Schedule", false) :
                                                     new FormatItem(Resources.PO_SequentialNumber, "%SequentialNumber%", "1505", false);
            items.Add(uniqueNumberFormattingItem);
            items.Add(new FormatItem(Resources.PO_Fixedtext, "%FixedText%", string.Empty, false));
            items.Add(new FormatItem(Resources.PF_Subject, "%Subject%", "A Sample Subject", false));
            items.Add(new FormatItem(Resources.PF_FilersName, "%FilerName%", "Lisa Simpson", false));
            items.Add(new FormatItem(Resources.PF_FilersInitals, "%FilerInitials%", "LS", false));
            items.Add(new FormatItem(Resources.PF_SendersName, "%SenderName%", "Adrian Mole", false));
            items.Add(new FormatItem(Resources.PF_SendersInitial, "%SenderInitials%", "AM", false));
            items.Add(new FormatItem(Resources.PF_RecipientsName, "%RecipientName%", "Jane Doe et al", false));
            items.Add(new FormatItem(Resources.PF_RecipientsInitial, "%RecipientInitials%", "JD et al", false));
            items.Add(new FormatItem(Resources.PR_LocationDescription, "%LocDescription%", "A Sample Description", false));
            // Sent, received and filing dates all use the same clock properties, so their samples
            // all show the current time rather than distinct dates.
            items.Add(new FormatItem(Resources.PF_SentDay, "%Sent_d%", GetDayOfCurrentDateTime, false));
            items.Add(new FormatItem(Resources.PF_SentMonth, "%Sent_m%", GetMonthOfCurrentDateTime, false));
            items.Add(new FormatItem(Resources.PF_SentYear_YY, "%Sent_y%", GetYearsLastTwoDigitsOfCurrentDateTime, false));
            items.Add(new FormatItem(Resources.PF_SentYear_YYYY, "%Sent_Y%", GetYearOfCurrentDateTime, false));
            items.Add(new FormatItem(Resources.PF_SentHours, "%Sent_H%", GetHourOfCurrentDateTime, false));
            items.Add(new FormatItem(Resources.PF_SentMinutes, "%Sent_M%", GetMinutesOfCurrentDateTime, false));
            items.Add(new FormatItem(Resources.PF_SentSeconds, "%Sent_S%", GetSecondsOfCurrentDateTime, false));
            items.Add(new FormatItem(Resources.PF_ReceivedDay, "%Received_d%", GetDayOfCurrentDateTime, false));
            items.Add(new FormatItem(Resources.PF_ReceivedMonth, "%Received_m%", GetMonthOfCurrentDateTime, false));
            items.Add(new FormatItem(Resources.PF_ReceivedYear_YY, "%Received_y%", GetYearsLastTwoDigitsOfCurrentDateTime, false));
            items.Add(new FormatItem(Resources.PF_ReceivedYear_YYYY, "%Received_Y%", GetYearOfCurrentDateTime, false));
            items.Add(new FormatItem(Resources.PF_ReceivedHours, "%Received_H%", GetHourOfCurrentDateTime, false));
            items.Add(new FormatItem(Resources.PF_ReceivedMinutes, "%Received_M%", GetMinutesOfCurrentDateTime, false));
            items.Add(new FormatItem(Resources.PF_ReceivedSeconds, "%Received_S%", GetSecondsOfCurrentDateTime, false));
            items.Add(new FormatItem(Resources.PF_FilingDay, "%Filing_d%", GetDayOfCurrentDateTime, false));
            items.Add(new FormatItem(Resources.PF_FilingMonth, "%Filing_m%", GetMonthOfCurrentDateTime, false));
            items.Add(new FormatItem(Resources.PF_FilingYear_YY, "%Filing_y%", GetYearsLastTwoDigitsOfCurrentDateTime, false));
            items.Add(new FormatItem(Resources.PF_FilingYear_YYYY, "%Filing_Y%", GetYearOfCurrentDateTime, false));
            items.Add(new FormatItem(Resources.PF_FilingHours, "%Filing_H%", GetHourOfCurrentDateTime, false));
            items.Add(new FormatItem(Resources.PF_FilingMinutes, "%Filing_M%", GetMinutesOfCurrentDateTime, false));
            items.Add(new FormatItem(Resources.PF_FilingSeconds, "%Filing_S%", GetSecondsOfCurrentDateTime, false));
            
            // Appended after the filing block, so meeting entries always come last; with the flag
            // false the list ends at the filing seconds entry.
            if (isCalendarItem)
            {
                items.Add(new FormatItem(Resources.PF_MeetingStartDay, "%Start_d%", GetDayOfCurrentDateTime, false));
                items.Add(new FormatItem(Resources.PF_MeetingStartMonth, "%Start_m%", GetMonthOfCurrentDateTime, false));
                items.Add(new FormatItem(Resources.PF_MeetingStartYear_YY, "%Start_y%", GetYearsLastTwoDigitsOfCurrentDateTime, false));
                items.Add(new FormatItem(Resources.PF_MeetingStartYear_YYYY, "%Start_Y%", GetYearOfCurrentDateTime, false));
                items.Add(new FormatItem(Resources.PF_MeetingStartHours, "%Start_H%", GetHourOfCurrentDateTime, false));
                items.Add(new FormatItem(Resources.PF_MeetingStartMinutes, "%Start_M%", GetMinutesOfCurrentDateTime, false));
                items.Add(new FormatItem(Resources.PF_MeetingStartSeconds, "%Start_S%", GetSecondsOfCurrentDateTime, false));
                items.Add(new FormatItem(Resources.PF_MeetingEndDay, "%End_d%", GetDayOfCurrentDateTime, false));
                items.Add(new FormatItem(Resources.PF_MeetingEndMonth, "%End_m%", GetMonthOfCurrentDateTime, false));
                items.Add(new FormatItem(Resources.PF_MeetingEndYear_YY, "%End_y%", GetYearsLastTwoDigitsOfCurrentDateTime, false));
                items.Add(new FormatItem(Resources.PF_MeetingEndYear_YYYY, "%End_Y%", GetYearOfCurrentDateTime, false));
                items.Add(new FormatItem(Resources.PF_MeetingEndHours, "%End_H%", GetHourOfCurrentDateTime, false));
                items.Add(new FormatItem(Resources.PF_MeetingEndMinutes, "%End_M%", GetMinutesOfCurrentDateTime, false));
                items.Add(new FormatItem(Resources.PF_MeetingEndSeconds, "%End_S%", GetSecondsOfCurrentDateTime, false));
                // Unlike the other meeting entries, the location sample is fixed text, not a clock
                // value.
                items.Add(new FormatItem(Resources.PF_MeetingLocation, "%MeetingLocation_S%", "Meeting Room-2", false));
            }

            return items;
        }
    }
}
