/*
 * Lists message kinds as integer-backed enum values, each paired with a readable label in a
 * Description attribute that code can read through reflection.
 */
using System.ComponentModel;

namespace ValvaRo.Search.Utilities
{
    public enum MessageType
    {
        /// <summary>
        /// AllTypes is zero, so any MessageType field left unset holds it by default.
        /// </summary>
        [Description("All Types")]
        AllTypes = 0,
        [Description("Message")]
        Message = 1,
        [Description("Calendar Items - All")]
        CalendarItemsAll = 2,
        [Description("Appointment")]
        Appointment = 3,
        [Description("Meeting Request")]
        MeetingRequest = 4,
        [Description("Meeting Response")]
        MeetingResponse = 5,
        [Description("Report")]
        Report = 6,
    }
}
