namespace ValvaRo.Common.Native
{
    using System;
    using System.Runtime.InteropServices;
    using System.Windows.Forms;

    /// <summary>
    /// The native window of an Office window object (an Outlook explorer or inspector), to own
    /// dialogs shown over it.
    /// </summary>
    public class OfficeWin32Window : IWin32Window
    {
        public OfficeWin32Window(object officeWindow)
        {
            if (officeWindow is IOleWindow oleWindow)
            {
                oleWindow.GetWindow(out IntPtr handle);
                this.Handle = handle;
            }
            else
            {
                // Outlook's top-level windows share this class; the caption tells them apart.
                this.Handle = NativeMethods.FindWindow("rctrl_renwnd32", (string)((dynamic)officeWindow).Caption);
            }
        }

        public IntPtr Handle { get; private set; }

        [ComImport]
        [Guid("00000114-0000-0000-C000-000000000046")]
        [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
        private interface IOleWindow
        {
            void GetWindow(out IntPtr phwnd);

            void ContextSensitiveHelp([MarshalAs(UnmanagedType.Bool)] bool fEnterMode);
        }
    }
}
