using System;
using System.Windows.Forms;
using ValvaRo.Common.Native;

namespace Pellenex.ValvaRo.Managed
{
    /// <summary>
    /// The hidden top-level window of the add-in that the "Filing Status" and "Search Status"
    /// buttons and the other ValvaRo programs broadcast to; it shows the dashboard, on the search
    /// tab for the search message.
    /// </summary>
    internal sealed class DashboardMessageWindow : NativeWindow, IDisposable
    {
        private readonly uint showMessage = Wrappers.RegisterWindowMessage("Pellenex-ValvaRo-Console-Show");

        private readonly uint showSearchMessage = Wrappers.RegisterWindowMessage("Pellenex-ValvaRo-Console-Show-Search");

        internal DashboardMessageWindow()
        {
            this.CreateHandle(new CreateParams());
        }

        protected override void WndProc(ref Message m)
        {
            if (m.Msg == unchecked((int)this.showMessage))
            {
                ConsoleUI.Manager.Show();
            }
            else if (m.Msg == unchecked((int)this.showSearchMessage))
            {
                ConsoleUI.Manager.Show(ConsoleUI.Model.TabHeaders.Search);
            }

            base.WndProc(ref m);
        }

        public void Dispose()
        {
            this.DestroyHandle();
        }
    }
}
