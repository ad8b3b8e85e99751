namespace Pellenex.ValvaRo.Collections.Workflow
{
    using System;
    using System.Windows;
    using System.Windows.Interop;
    using Pellenex.ValvaRo.Collections.Utilities;

    /// <summary>
    /// Processes management messages.
    /// </summary>
    public class WindowMessageProcessor
    {
        /// <summary>
        /// Registered message names must match the strings used by every process that broadcasts or
        /// listens, or messages will not be seen.
        /// </summary>
        private static string saveMessage = "ValvaRo-Collections-Update";
        private static string updateMessage = "ValvaRo-Filing-Location-Modified";
        private static string openCollectionMessage = "ValvaRo-Collections-Open";
        private static string activateWindowMessage = "ValvaRo-SingleLocationWindow-Activate";

        private readonly uint shutdownMessage;
        private readonly uint openMessage;
        private readonly uint activateMessage;

        /// <summary>
        /// Initializes a new instance of the WindowMessageProcessor class.
        /// </summary>
        /// <param name="window">Window monitoring messages.</param>
        public WindowMessageProcessor(Window window)
        {
            // The shutdown message has no matching send method here and is only received.
            this.shutdownMessage = global::ValvaRo.Common.Native.Wrappers.RegisterWindowMessage("ValvaRo-Shutdown-Message");
            // This uses the same text as openCollectionMessage, so SendOpenCollectionMessage
            // raises OpenCollection in listening windows.
            this.openMessage = global::ValvaRo.Common.Native.Wrappers.RegisterWindowMessage("ValvaRo-Collections-Open");
            this.activateMessage = global::ValvaRo.Common.Native.Wrappers.RegisterWindowMessage(WindowMessageProcessor.activateWindowMessage);
            (PresentationSource.FromVisual(window) as HwndSource).AddHook(this.WndProc);
        }

        /// <summary>
        /// This event is raised when MailLink is shutting down.
        /// </summary>
        public event EventHandler Shutdown;

        /// <summary>
        /// This event is raised when MailLink is opening a collection.
        /// </summary>
        public event EventHandler OpenCollection;

        /// <summary>
        /// This event is raised when MailLink is asking the process to activate its windows.
        /// </summary>
        public event EventHandler Activate;

        /// <summary>
        /// Broadcasts management messages.
        /// </summary>
        public static void BroadCastMessages()
        {
            SendSaveMessage();
            SendUpdateMessage();
        }

        public static void SendSaveMessage()
        {
            global::ValvaRo.Common.Native.Wrappers.BroadcastRegisteredMessage(WindowMessageProcessor.saveMessage);
        }

        /// <summary>
        /// Send Filing location option update message.
        /// </summary>
        public static void SendUpdateMessage()
        {
            global::ValvaRo.Common.Native.Wrappers.BroadcastRegisteredMessage(WindowMessageProcessor.updateMessage);
        }

        public static void SendOpenCollectionMessage()
        {
            global::ValvaRo.Common.Native.Wrappers.BroadcastRegisteredMessage(WindowMessageProcessor.openCollectionMessage);
        }

        /// <summary>
        /// Send a message to the locations window process to activate itself. This tells the process that someone else is trying to start it up.
        /// </summary>
        public static void SendActivateMessage()
        {
            global::ValvaRo.Common.Native.Wrappers.BroadcastRegisteredMessage(WindowMessageProcessor.activateWindowMessage);
        }

        private IntPtr WndProc(IntPtr hwnd, int msg, IntPtr wparam, IntPtr lparam, ref bool handled)
        {
            // Registered message ids are only known at runtime, so an if chain is used instead of
            // a switch.
            if (msg == this.shutdownMessage)
            {
                // Marking the message handled stops other hooks from processing it. The return
                // value is always zero.
                handled = true;
                this.OnShutdown();
            }
            else if (msg == this.openMessage)
            {
                handled = true;
                this.OnOpenCollection();
            }
            else if (msg == this.activateMessage)
            {
                handled = true;
                this.OnActivate();
            }

            return IntPtr.Zero;
        }

        private void OnShutdown()
        {
            // Copying the delegate first keeps an unsubscribe between the check and the call from
            // causing a null invoke.
            EventHandler handler = this.Shutdown;
            if (handler != null)
            {
                handler(this, EventArgs.Empty);
            }
        }

        private void OnOpenCollection()
        {
            EventHandler handler = this.OpenCollection;
            if (handler != null)
            {
                handler(this, EventArgs.Empty);
            }
        }

        private void OnActivate()
        {
            EventHandler handler = this.Activate;
            if (handler != null)
            {
                handler(this, EventArgs.Empty);
            }
        }
    }
}
