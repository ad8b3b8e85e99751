using System.Windows;

namespace Pellenex.SnapnSendLib.Infrastructure
{
    /// <summary>
    /// Keys of the themed brushes of Snap'n'Send's note windows, looked up as dynamic resources.
    /// </summary>
    public static class ThemedColorResource
    {
        public static readonly ComponentResourceKey SnapNSend_NoteWindow_ControlBorderBrush = new ComponentResourceKey(typeof(ThemedColorResource), "SnapNSend_NoteWindow_ControlBorderBrush");
        public static readonly ComponentResourceKey SnapNSend_NoteWindow_FillBrush = new ComponentResourceKey(typeof(ThemedColorResource), "SnapNSend_NoteWindow_FillBrush");
        public static readonly ComponentResourceKey SnapNSend_NoteWindow_TextBrush = new ComponentResourceKey(typeof(ThemedColorResource), "SnapNSend_NoteWindow_TextBrush");
    }
}
