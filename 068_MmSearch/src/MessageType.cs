/*
 * Lists message kinds with explicit numeric values, each paired with a readable label through
 * System.ComponentModel's Description attribute.
 */
using System.ComponentModel;

namespace MmSearch
{
    public enum MessageType
    {
        /// <summary>
        /// AllTypes is zero, so an unset MessageType value defaults to it.
        /// </summary>
        [Description("All Types")]            AllTypes = 0,
        [Description("Message")]              Message = 1,
        [Description("Calendar Items - All")] CalendarItemsAll = 2,
        [Description("Appointment")]          Appointment = 3,
        [Description("Meeting Request")]      MeetingRequest = 4,
        [Description("Meeting Response")]     MeetingResponse = 5,
        [Description("Report")]               Report = 6,
    }
}
