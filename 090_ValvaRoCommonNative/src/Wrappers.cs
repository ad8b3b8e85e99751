namespace ValvaRo.Common.Native
{
    using System;
    using System.Text;

    /// <summary>
    /// Windows calls used across ValvaRo: registered window messages between its processes,
    /// edit control cue banners and margins, I/O cancellation, mapped drives and error mode.
    /// </summary>
    public static class Wrappers
    {
        public static uint RegisterWindowMessage(string message)
        {
            return NativeMethods.RegisterWindowMessage(message);
        }

        /// <summary>Posts the registered message to every top-level window.</summary>
        public static void BroadcastRegisteredMessage(uint message)
        {
            Broadcast(message, IntPtr.Zero, IntPtr.Zero);
        }

        public static void BroadcastRegisteredMessage(string message)
        {
            BroadcastRegisteredMessage(message, IntPtr.Zero, IntPtr.Zero);
        }

        public static void BroadcastRegisteredMessage(string message, IntPtr wParam, IntPtr lParam)
        {
            try
            {
                Broadcast(RegisterWindowMessage(message), wParam, lParam);
            }
            catch (EntryPointNotFoundException)
            {
                // No window messages where user32 is absent (Mono): there is no window to tell.
            }
        }

        static void Broadcast(uint message, IntPtr wParam, IntPtr lParam)
        {
            try
            {
                NativeMethods.PostMessage(NativeMethods.HWND_BROADCAST, message, wParam, lParam);
            }
            catch (EntryPointNotFoundException)
            {
                // As above: a broadcast reaches no window where user32 is absent.
            }
        }

        public static IntPtr GetActiveWindow()
        {
            return NativeMethods.GetActiveWindow();
        }

        /// <summary>Cancels the synchronous I/O the given thread is blocked in.</summary>
        public static bool CancelSynchronousIo(uint threadId)
        {
            IntPtr thread = NativeMethods.OpenThread(NativeMethods.THREAD_TERMINATE, false, threadId);
            if (thread == IntPtr.Zero)
            {
                return false;
            }

            try
            {
                return NativeMethods.CancelSynchronousIo(thread);
            }
            finally
            {
                NativeMethods.CloseHandle(thread);
            }
        }

        /// <summary>Shows the text in an empty edit control.</summary>
        public static void SetCueBanner(IntPtr editControl, string text)
        {
            NativeMethods.SendMessage(editControl, NativeMethods.EM_SETCUEBANNER, IntPtr.Zero, text);
        }

        /// <summary>Keeps the given width free at the right of an edit control.</summary>
        public static void SetEditControlRightMargin(IntPtr editControl, int margin)
        {
            NativeMethods.SendMessage(editControl, NativeMethods.EM_SETMARGINS, new IntPtr(NativeMethods.EC_RIGHTMARGIN), new IntPtr(margin << 16));
        }

        /// <summary>Gets the network path a drive ("X:") is mapped to; 0 on success.</summary>
        public static int WNetGetConnection(string localName, StringBuilder remoteName)
        {
            int length = remoteName.Capacity;
            return NativeMethods.WNetGetConnection(localName, remoteName, ref length);
        }

        public static NativeMethods.ErrorModes SetErrorMode(NativeMethods.ErrorModes mode)
        {
            try
            {
                return NativeMethods.SetErrorMode(mode);
            }
            catch (EntryPointNotFoundException)
            {
                // No error mode where kernel32 is absent (Mono): there is no previous mode.
                return 0;
            }
        }
    }
}
