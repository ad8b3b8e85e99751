namespace MmSearch
{
    using System.Windows.Forms;

    /// <summary>Provides an extended win forms MonthCalendar with a fix for the auto scrolling issue.</summary>
    internal sealed class ExtendedMonthCalendar : MonthCalendar
    {
        // WM_TIMER
        private int timerMessage = 275;

        /// <summary>
        /// Only the message id is checked, so every WM_TIMER message is dropped before reaching the
        /// native calendar, not just the ones raised over the navigation buttons.
        /// </summary>
        protected override void WndProc(ref Message m)
        {
            // Message raised when hovering over back/forward button.
            // This is unofficially setup from the MouseHover message when clicking and holding
            // (subclassing base and manually raising the mouse up event like we were doing previously
            // does not help) and cannot be disabled in the message handling.
            if (m.Msg == this.timerMessage)
            {
                // The simplest way I found to stop the tooltip being raised is to swallow the message.
                // Handling the mouse hover and mouse move handlers does not work.
                return;
            }

            base.WndProc(ref m);
        }
    }
}
