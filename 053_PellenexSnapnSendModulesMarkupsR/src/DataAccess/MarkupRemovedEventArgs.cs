/*
 * Carries the markup instance that the markup repository has just removed, for MarkupRemoved
 * subscribers.
 */
using System;
using Pellenex.SnapnSend.Infrastructure.Models;

namespace Pellenex.SnapnSend.Modules.MarkupsRepository.DataAccess
{
    public class MarkupRemovedEventArgs : EventArgs
    {
        public MarkupRemovedEventArgs(Markup oldMarkup)
        {
            OldMarkup = oldMarkup;
        }

        public Markup OldMarkup { get; private set; }
    }
}
