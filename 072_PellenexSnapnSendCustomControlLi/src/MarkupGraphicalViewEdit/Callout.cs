/*
 * Declares an internal Callout class with only an empty public constructor.
 */
using System.Windows;
using Pellenex.SnapnSendLib;

namespace Pellenex.SnapnSendCustomControlLib.MarkupGraphicalViewEdit
{
    class Callout
    {
        public Callout()
        {
        }
    }
}
