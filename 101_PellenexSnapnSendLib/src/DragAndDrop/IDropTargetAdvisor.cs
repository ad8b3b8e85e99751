using System.Windows;

namespace Pellenex.SnapnSendLib.DragAndDrop
{
    /// <summary>
    /// Decides what a drop onto a target does: the effects it allows and the work when the drop finishes.
    /// </summary>
    public interface IDropTargetAdvisor
    {
        IDataObject DropObject { get; set; }

        DependencyObject DropTarget { get; set; }

        void FinishDrop(Point dropPoint);

        DragDropEffects GetDragDropEffects();
    }
}
