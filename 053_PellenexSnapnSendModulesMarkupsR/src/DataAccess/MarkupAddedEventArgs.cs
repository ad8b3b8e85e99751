/*
 * Carries the markup instance that the markup repository has just added, for MarkupAdded
 * subscribers.
 */
using System;
using Pellenex.SnapnSend.Infrastructure.Models;

namespace Pellenex.SnapnSend.Modules.MarkupsRepository.DataAccess
{
    public class MarkupAddedEventArgs : EventArgs
    {
        public MarkupAddedEventArgs(Markup newMarkup)
        {
            NewMarkup = newMarkup;
        }
        public Markup NewMarkup { get; private set; }
    }
}
