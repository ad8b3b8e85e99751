using System;

namespace Pellenex.ValvaRo.Collections.Workflow.ViewModel
{
    /// <summary>
    /// Carries a message text, e.g. why dropped items could not be added.
    /// </summary>
    public class StringEventArgs : EventArgs
    {
        public StringEventArgs(string message)
        {
            this.Message = message;
        }

        public string Message { get; private set; }
    }
}
