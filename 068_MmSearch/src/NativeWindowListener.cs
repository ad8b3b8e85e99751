/*
 * Listens to a native window's messages for one message id obtained from a fixed name. When that
 * message arrives, it raises ShutdownRequested after the default handling has run.
 */
using System;
using System.Windows.Forms;
using ValvaRo.Common.Native;

namespace MmSearch
{
  internal class NativeWindowListener : NativeWindow
  {
    public event EventHandler<EventArgs> ShutdownRequested;
    private uint shutdownMessage = Wrappers.RegisterWindowMessage("ValvaRo-Shutdown-Message");

    public NativeWindowListener()
    {
    }

    protected override void WndProc(ref Message m)
    {
      base.WndProc(ref m);
      if (m.Msg == shutdownMessage)
      {
        OnShutdownRequested(this, EventArgs.Empty);
      }
    }

    private void OnShutdownRequested(object sender, EventArgs e)
    {
      // Copying the delegate first means a handler removed between the null check and the call
      // cannot cause a null invocation.
      EventHandler<EventArgs> shutdownRequested = ShutdownRequested;
      if (shutdownRequested != null) shutdownRequested(sender, e);
    }
  }
}
