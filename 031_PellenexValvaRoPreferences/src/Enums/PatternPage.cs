/*
 * Names the pattern pages, with None meaning no page.
 */
namespace Pellenex.ValvaRo.Preferences.Enums
{
    public enum PatternPage
    {
        Review,
        Attachments,
        ReceivedMessages,
        SentMessages,
        CalendarItems,
        None
    }
}
