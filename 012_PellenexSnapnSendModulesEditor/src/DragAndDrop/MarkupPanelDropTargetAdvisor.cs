/*
 * Decides whether a drag over a markup panel is accepted and, on drop, passes the dropped content
 * to the panel's MarkupItemEditViewModel. Both methods read DropObject and DropTarget, which must
 * be set before either is called, and get the view model from the target's DataContext.
 * GetDragDropEffects returns Copy or None for the cursor. FinishDrop takes one kind of content (a
 * file list, a device-independent bitmap stream or a bitmap image), runs the matching add command
 * and then the command that sizes the markup to its image objects.
 */
using Pellenex.SnapnSend.Modules.Editor.ViewModels;
using Pellenex.SnapnSendLib.DragAndDrop;
using System.IO;
using System.Windows;

namespace Pellenex.SnapnSend.Modules.Editor.DragAndDrop
{
    public class MarkupPanelDropTargetAdvisor : IDropTargetAdvisor
    {
        public IDataObject DropObject { get; set; }
        public DependencyObject DropTarget { get; set; }

        /// <summary>
        /// Does nothing when the target is not a FrameworkElement, no data object is set, or the
        /// DataContext is not a MarkupItemEditViewModel. Formats are checked in the order file
        /// drop, DIB, bitmap, and only the first one present is used, so a drop carrying several
        /// formats is added once.
        /// </summary>
        public void FinishDrop(Point dropPoint)
        {
            if (DropTarget is FrameworkElement && DropObject != null)
            {
                MarkupItemEditViewModel targetViewModel = (DropTarget as FrameworkElement)?.DataContext as MarkupItemEditViewModel;
                if (targetViewModel == null)
                {
                    return;
                }

                // If this is the first image added to the markup then we need to size the markup
                // to the size of the first added image.
                bool sizeMarkupToFitFirstAddedImages = targetViewModel.Markup.SSFObjects.Count == 0;

                if (DropObject.GetDataPresent(DataFormats.FileDrop))
                {
                    if (DropObject.GetData(DataFormats.FileDrop) is string[] files)
                    {
                        if (targetViewModel.AddObjectsFromFileCommand.CanExecute(files))
                        {
                            targetViewModel.AddObjectsFromFileCommand.Execute(files);

                            // The sizing step runs only when the add command was allowed to
                            // execute.
                            if (targetViewModel.SizeMarkupToFitImageObjectsCommand.CanExecute(sizeMarkupToFitFirstAddedImages))
                            {
                                targetViewModel.SizeMarkupToFitImageObjectsCommand.Execute(sizeMarkupToFitFirstAddedImages);
                            }
                        }
                    }
                }
                else if (DropObject.GetDataPresent(DataFormats.Dib, autoConvert: true))
                {
                    if (DropObject.GetData(DataFormats.Dib, autoConvert: true) is System.IO.Stream stream)
                    {
                        if (targetViewModel.AddDibCommand.CanExecute(stream))
                        {
                            targetViewModel.AddDibCommand.Execute(stream);

                            if (targetViewModel.SizeMarkupToFitImageObjectsCommand.CanExecute(sizeMarkupToFitFirstAddedImages))
                            {
                                targetViewModel.SizeMarkupToFitImageObjectsCommand.Execute(sizeMarkupToFitFirstAddedImages);
                            }
                        }
                    }
                }
                else if (DropObject.GetDataPresent(DataFormats.Bitmap, autoConvert: true))
                {
                    if (DropObject.GetData(DataFormats.Bitmap, autoConvert: true) is System.Drawing.Image image)
                    {
                        if (targetViewModel.AddImageCommand.CanExecute(image))
                        {
                            targetViewModel.AddImageCommand.Execute(image);

                            if (targetViewModel.SizeMarkupToFitImageObjectsCommand.CanExecute(sizeMarkupToFitFirstAddedImages))
                            {
                                targetViewModel.SizeMarkupToFitImageObjectsCommand.Execute(sizeMarkupToFitFirstAddedImages);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Returns Copy for DIB or bitmap data without checking the view model. For a file list it
        /// returns Copy only when the view model exists and AddObjectsFromFileCommand accepts those
        /// files. Anything else gives None. Image formats are tested before file drops here, which
        /// is the reverse of the order FinishDrop uses.
        /// </summary>
        public DragDropEffects GetDragDropEffects()
        {
            DragDropEffects dragDropEffects = DragDropEffects.None;

            if (DropTarget is FrameworkElement && DropObject != null)
            {
                MarkupItemEditViewModel targetViewModel = (DropTarget as FrameworkElement).DataContext as MarkupItemEditViewModel;

                if (DropObject.GetDataPresent(DataFormats.Dib, autoConvert: true)
                    || DropObject.GetDataPresent(DataFormats.Bitmap, autoConvert: true))
                {
                    dragDropEffects = DragDropEffects.Copy;
                }
                else if (DropObject.GetDataPresent(DataFormats.FileDrop))
                {
                    if (DropObject.GetData(DataFormats.FileDrop) is string[] files)
                    {
                        if (targetViewModel != null && targetViewModel.AddObjectsFromFileCommand.CanExecute(files))
                        {
                            dragDropEffects = DragDropEffects.Copy;
                        }
                    }
                }
            }

            return dragDropEffects;
        }
    }
}
