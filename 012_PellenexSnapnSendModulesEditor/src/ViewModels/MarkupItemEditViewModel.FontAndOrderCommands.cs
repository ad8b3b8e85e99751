/*
 * Provides the commands that restyle selected text annotations and change the stacking order of
 * the objects in Markup.SSFObjects, where index 0 is the bottom. Each group command takes an
 * ignored parameter, collects the selected items, filters them through a per-item command's
 * CanExecute and runs that command's Execute on each. The group command brackets the batch with
 * Begin/EndUndoGroup so it forms one undo step, and shows any exception through the message
 * service. The per-item font commands copy the current Selected* value onto one annotation. The
 * per-item order commands remove an object and reinsert it lower in the collection. Every command
 * property creates its DelegateCommand on first access and caches it in a backing field.
 */
using System;
using System.Linq;
using Microsoft.Practices.Composite.Presentation.Commands;
using Pellenex.SnapnSend.Infrastructure.Models;
using Pellenex.SnapnSend.Infrastructure.UndoRedo;
using Pellenex.SnapnSendLib.ViewModel;

namespace Pellenex.SnapnSend.Modules.Editor.ViewModels
{
    public partial class MarkupItemEditViewModel : ViewModelBase, IDisposable
    {
        #region Command Properties & Methods

        #region ChangeAnnotationFontFamilyCommand
        /// <summary>
        /// Enabled when Markup.SSFObjects holds at least one selected TextAnnotation; a markup
        /// whose only selected objects are other kinds returns false.
        /// </summary>
        private bool ChangeSelectedAnnotationsFontFamily_CanExecute(object parameter)
        {
            var selectedAnnotationsCount = (from ssfObj in Markup.SSFObjects where ssfObj is TextAnnotation && ssfObj.IsSelected select ssfObj as TextAnnotation).Count();
            return selectedAnnotationsCount > 0;
        }

        /// <summary>
        /// Created on first access and cached, so bindings and internal callers share one instance
        /// with its CanExecute wiring.
        /// </summary>
        public DelegateCommand<TextAnnotation> ChangeAnnotationFontFamilyCommand
        {
            get
            {
                if (_changeAnnotationFontFamilyCommand == null)
                {
                    _changeAnnotationFontFamilyCommand = new DelegateCommand<TextAnnotation>(ChangeAnnotationFontFamily_Execute, ChangeAnnotationFontFamily_CanExecute);
                }
                return _changeAnnotationFontFamilyCommand;
            }
        }

        /// <summary>
        /// Execute can be called without a prior CanExecute check, so it repeats the null tests. It
        /// stores the Source string of the chosen family rather than the family object.
        /// </summary>
        private void ChangeAnnotationFontFamily_Execute(TextAnnotation textAnnotation)
        {
            if (textAnnotation != null && SelectedFontFamily != null)
            {
                textAnnotation.Font.FontFamily = SelectedFontFamily.Source;
            }
        }

        private bool ChangeAnnotationFontFamily_CanExecute(TextAnnotation textAnnotation)
        {
            // Returns false when the annotation already uses the selected family, so a batch skips
            // annotations that would not change.
            return textAnnotation != null && SelectedFontFamily != null && textAnnotation.Font.FontFamily != SelectedFontFamily.Source;
        }
        #endregion

        #region ChangeSelectedAnnotationsFontSizeCommand

        public DelegateCommand<object> ChangeSelectedAnnotationsFontSizeCommand
        {
            get
            {
                if (_changeSelectedAnnotationsFontSizeCommand == null)
                {
                    _changeSelectedAnnotationsFontSizeCommand = new DelegateCommand<object>(ChangeSelectedAnnotationsFontSize_Execute, ChangeSelectedAnnotationsFontSize_CanExecute);
                }
                return _changeSelectedAnnotationsFontSizeCommand;
            }
        }

        /// <summary>
        /// Applies SelectedFontSize to every selected text annotation as one undo group, delegating
        /// each change to ChangeAnnotationFontSizeCommand.
        /// </summary>
        private void ChangeSelectedAnnotationsFontSize_Execute(object parameter)
        {
            // The group is opened before the try and closed after the catch, so it is closed even
            // when a change throws. Annotations changed before the failure stay changed and belong
            // to the group.
            UndoRedoManager.BeginUndoGroup();

            try
            {
                // The query is lazy and runs over the live collection during the loop. It needs no
                // snapshot because these changes only set font properties, unlike the reorder
                // commands below.
                var selectedAnnotations = from ssfObj in Markup.SSFObjects where ssfObj is TextAnnotation && ssfObj.IsSelected select ssfObj as TextAnnotation;
                // Skips annotations already at the target size. For example, with selected sizes
                // 12, 14 and 12 and SelectedFontSize 12, only the 14 one is changed and recorded.
                foreach (var annotation in selectedAnnotations.Where(a => ChangeAnnotationFontSizeCommand.CanExecute(a)))
                {
                    ChangeAnnotationFontSizeCommand.Execute(annotation);
                }
            }
            catch (Exception ex)
            {
                // The exception ends the loop, so annotations after the failing one keep their old
                // size.
                _messageService.ShowError(ex.Message);
            }

            UndoRedoManager.EndUndoGroup();
        }

        private bool ChangeSelectedAnnotationsFontSize_CanExecute(object parameter)
        {
            var selectedAnnotationsCount = (from ssfObj in Markup.SSFObjects where ssfObj is TextAnnotation && ssfObj.IsSelected select ssfObj as TextAnnotation).Count();
            return selectedAnnotationsCount > 0;
        }
        #endregion

        #region ChangeAnnotationFontSizeCommand

        public DelegateCommand<TextAnnotation> ChangeAnnotationFontSizeCommand
        {
            get
            {
                if (_changeAnnotationFontSizeCommand == null)
                {
                    _changeAnnotationFontSizeCommand = new DelegateCommand<TextAnnotation>(ChangeAnnotationFontSize_Execute, ChangeAnnotationFontSize_CanExecute);
                }
                return _changeAnnotationFontSizeCommand;
            }
        }

        /// <summary>
        /// The size is copied as is, with no range check here.
        /// </summary>
        private void ChangeAnnotationFontSize_Execute(TextAnnotation textAnnotation)
        {
            if (textAnnotation != null)
            {
                textAnnotation.Font.FontSize = SelectedFontSize;
            }
        }

        private bool ChangeAnnotationFontSize_CanExecute(TextAnnotation textAnnotation)
        {
            // False for a null annotation or one already at SelectedFontSize, which is the filter
            // the group command relies on.
            return textAnnotation != null && textAnnotation.Font.FontSize != SelectedFontSize;
        }
        #endregion

        #region ChangeSelectedAnnotationsFontColorCommand
        public DelegateCommand<object> ChangeSelectedAnnotationsFontColorCommand
        {
            get
            {
                if (_changeSelectedAnnotationsFontColorCommand == null)
                {
                    _changeSelectedAnnotationsFontColorCommand = new DelegateCommand<object>(ChangeSelectedAnnotationsFontColor_Execute, ChangeSelectedAnnotationsFontColor_CanExecute);
                }
                return _changeSelectedAnnotationsFontColorCommand;
            }
        }

        /// <summary>
        /// Same batch pattern as the font size command, applying SelectedFontColor through
        /// ChangeAnnotationFontColorCommand inside one undo group.
        /// </summary>
        private void ChangeSelectedAnnotationsFontColor_Execute(object parameter)
        {
            UndoRedoManager.BeginUndoGroup();

            try
            {
                var selectedAnnotations = from ssfObj in Markup.SSFObjects where ssfObj is TextAnnotation && ssfObj.IsSelected select ssfObj as TextAnnotation;
                foreach (var annotation in selectedAnnotations.Where(a => ChangeAnnotationFontColorCommand.CanExecute(a)))
                {
                    ChangeAnnotationFontColorCommand.Execute(annotation);
                }
            }
            catch (Exception ex)
            {
                _messageService.ShowError(ex.Message);
            }

            UndoRedoManager.EndUndoGroup();
        }

        private bool ChangeSelectedAnnotationsFontColor_CanExecute(object parameter)
        {
            var selectedAnnotationsCount = (from ssfObj in Markup.SSFObjects where ssfObj is TextAnnotation && ssfObj.IsSelected select ssfObj as TextAnnotation).Count();
            return selectedAnnotationsCount > 0;
        }
        #endregion

        #region ChangeAnnotationFontColorCommand

        public DelegateCommand<TextAnnotation> ChangeAnnotationFontColorCommand
        {
            get
            {
                if (_changeAnnotationFontColorCommand == null)
                {
                    _changeAnnotationFontColorCommand = new DelegateCommand<TextAnnotation>(ChangeAnnotationFontColor_Execute, ChangeAnnotationFontColor_CanExecute);
                }
                return _changeAnnotationFontColorCommand;
            }
        }

        private void ChangeAnnotationFontColor_Execute(TextAnnotation textAnnotation)
        {
            if (textAnnotation != null && SelectedFontColor != null)
            {
                // Builds a new model Color from the A, R, G and B channels of SelectedFontColor
                // instead of assigning SelectedFontColor itself.
                textAnnotation.Font.FontColor = new Pellenex.SnapnSend.Infrastructure.Models.Color(SelectedFontColor.A, SelectedFontColor.R, SelectedFontColor.G, SelectedFontColor.B);
            }
        }

        private bool ChangeAnnotationFontColor_CanExecute(TextAnnotation textAnnotation)
        {
            // Disabled when the annotation's font color already matches SelectedFontColor as
            // judged by the != between the two, so unchanged annotations add nothing to the batch.
            return textAnnotation != null && SelectedFontColor != null && textAnnotation.Font.FontColor != SelectedFontColor;
        }
        #endregion

        #region ChangeSelectedAnnotationsFontBackgroundColorCommand
        public DelegateCommand<object> ChangeSelectedAnnotationsFontBackgroundColorCommand
        {
            get
            {
                if (_changeSelectedAnnotationsFontBackgroundColorCommand == null)
                {
                    _changeSelectedAnnotationsFontBackgroundColorCommand = new DelegateCommand<object>(ChangeSelectedAnnotationsFontBackgroundColor_Execute, ChangeSelectedAnnotationsFontBackgroundColor_CanExecute);
                }
                return _changeSelectedAnnotationsFontBackgroundColorCommand;
            }
        }

        /// <summary>
        /// Same batch pattern again, applying SelectedFontBackgroundColor through
        /// ChangeAnnotationFontBackgroundColorCommand.
        /// </summary>
        private void ChangeSelectedAnnotationsFontBackgroundColor_Execute(object parameter)
        {
            UndoRedoManager.BeginUndoGroup();

            try
            {
                var selectedAnnotations = from ssfObj in Markup.SSFObjects where ssfObj is TextAnnotation && ssfObj.IsSelected select ssfObj as TextAnnotation;
                foreach (var annotation in selectedAnnotations.Where(a => ChangeAnnotationFontBackgroundColorCommand.CanExecute(a)))
                {
                    ChangeAnnotationFontBackgroundColorCommand.Execute(annotation);
                }
            }
            catch (Exception ex)
            {
                _messageService.ShowError(ex.Message);
            }

            UndoRedoManager.EndUndoGroup();
        }

        private bool ChangeSelectedAnnotationsFontBackgroundColor_CanExecute(object parameter)
        {
            var selectedAnnotationsCount = (from ssfObj in Markup.SSFObjects where ssfObj is TextAnnotation && ssfObj.IsSelected select ssfObj as TextAnnotation).Count();
            return selectedAnnotationsCount > 0;
        }
        #endregion

        #region ChangeAnnotationFontBackgroundColorCommand
        public DelegateCommand<TextAnnotation> ChangeAnnotationFontBackgroundColorCommand
        {
            get
            {
                if (_changeAnnotationFontBackgroundColorCommand == null)
                {
                    _changeAnnotationFontBackgroundColorCommand = new DelegateCommand<TextAnnotation>(ChangeAnnotationFontBackgroundColor_Execute, ChangeAnnotationFontBackgroundColor_CanExecute);
                }
                return _changeAnnotationFontBackgroundColorCommand;
            }
        }

        private void ChangeAnnotationFontBackgroundColor_Execute(TextAnnotation textAnnotation)
        {
            if (textAnnotation != null && SelectedFontBackgroundColor != null)
            {
                // The background color is set on the annotation itself, not on its Font, unlike
                // the foreground color above.
                textAnnotation.FontBackgroundColor = new Pellenex.SnapnSend.Infrastructure.Models.Color(SelectedFontBackgroundColor.A, SelectedFontBackgroundColor.R, SelectedFontBackgroundColor.G, SelectedFontBackgroundColor.B);
            }
        }

        private bool ChangeAnnotationFontBackgroundColor_CanExecute(TextAnnotation textAnnotation)
        {
            return textAnnotation != null && SelectedFontBackgroundColor != null && textAnnotation.FontBackgroundColor != SelectedFontBackgroundColor;
        }
        #endregion

        #region SendSelectedSSFObjectsBackCommand
        public DelegateCommand<object> SendSelectedSSFObjectsBackCommand
        {
            get
            {
                if (_sendSelectedSSFObjectsBackCommand == null)
                {
                    _sendSelectedSSFObjectsBackCommand = new DelegateCommand<object>(SendSelectedSSFObjectsBackCommand_Execute, SendSelectedSSFObjectsBackCommand_CanExecute);
                }
                return _sendSelectedSSFObjectsBackCommand;
            }
        }

        /// <summary>
        /// Sends every selected object to the bottom of the stacking order as one undo step. Each
        /// object is reinserted at index 0, the top-most first, so the selected objects keep their
        /// relative order. For example, with selected objects at indexes 2 and 4, the one from 4
        /// goes to 0 first, then the one from 2 goes to 0 beneath it.
        /// </summary>
        private void SendSelectedSSFObjectsBackCommand_Execute(object parameter)
        {
            UndoRedoManager.BeginUndoGroup();
            try
            {
                // ToList takes a snapshot because each Execute removes and reinserts items in
                // Markup.SSFObjects, which the loop must not be enumerating at the same time.
                var selectedSSFObjects = Markup.SSFObjects.Where(ssfObj => ssfObj.IsSelected).Reverse().ToList();
                // The filter is evaluated per item as the loop reaches it, after the earlier
                // moves, so it sees the current index of each object.
                foreach (var ssfObj in selectedSSFObjects.Where(obj => SendSSFObjectBackCommand.CanExecute(obj)))
                {
                    SendSSFObjectBackCommand.Execute(ssfObj);
                }
            }
            catch (Exception ex)
            {
                _messageService.ShowError(ex.Message);
            }
            UndoRedoManager.EndUndoGroup();
        }

        private bool SendSelectedSSFObjectsBackCommand_CanExecute(object parameter)
        {
            // Enabled only when there are at least two objects and the bottom one is not selected.
            // For example, with [A, B, C] and C selected it is enabled, but with A and C selected
            // it is disabled.
            var selectedSSFObjects = Markup.SSFObjects.Where(ssfObj => ssfObj.IsSelected);
            // The Count check runs first, so First() is never called on an empty collection.
            return Markup.SSFObjects.Count > 1 && !selectedSSFObjects.Contains(Markup.SSFObjects.First());
        }
        #endregion

        #region SendSSFObjectBackCommand
        /// <summary>
        /// Private, so it is reached from inside the class rather than bound directly; here the
        /// group command drives it.
        /// </summary>
        private DelegateCommand<SSFObject> SendSSFObjectBackCommand
        {
            get
            {
                if (_sendSSFObjectBackCommand == null)
                {
                    _sendSSFObjectBackCommand = new DelegateCommand<SSFObject>(SendSSFObjectBackCommand_Execute, SendSSFObjectBackCommand_CanExecute);
                }
                return _sendSSFObjectBackCommand;
            }
        }

        /// <summary>
        /// Example: with [A, B, C] and obj C at index 2, removal leaves [A, B] and the insert at 0
        /// gives [C, A, B].
        /// </summary>
        private void SendSSFObjectBackCommand_Execute(SSFObject obj)
        {
            var objIndex = Markup.SSFObjects.IndexOf(obj);
            Markup.SSFObjects.RemoveAt(objIndex);
            Markup.SSFObjects.Insert(0, obj);
        }

        private bool SendSSFObjectBackCommand_CanExecute(SSFObject obj)
        {
            // IndexOf returns -1 for an object not in the collection and 0 for the bottom one, so
            // both are excluded. This keeps Execute from calling RemoveAt(-1).
            return Markup.SSFObjects.IndexOf(obj) > 0;
        }
        #endregion

        #region SendSelectedSSFObjectsBackwardCommand
        public DelegateCommand<object> SendSelectedSSFObjectsBackwardCommand
        {
            get
            {
                if (_sendSelectedSSFObjectsBackwardCommand == null)
                {
                    _sendSelectedSSFObjectsBackwardCommand = new DelegateCommand<object>(SendSelectedSSFObjectsBackwardCommand_Execute, SendSelectedSSFObjectsBackwardCommand_CanExecute);
                }
                return _sendSelectedSSFObjectsBackwardCommand;
            }
        }

        /// <summary>
        /// Moves each selected object one step down as one undo group. The snapshot keeps
        /// collection order, bottom first, so adjacent selections move together. For example, with
        /// [A, B, C, D] and B and C selected, B moves to give [B, A, C, D], then C moves to give
        /// [B, C, A, D]. Processing top first instead would move C below B and then B below C,
        /// swapping them back.
        /// </summary>
        private void SendSelectedSSFObjectsBackwardCommand_Execute(object parameter)
        {
            UndoRedoManager.BeginUndoGroup();
            try
            {
                // A snapshot again, because each step reorders the collection being read.
                var selectedSSFObjects = Markup.SSFObjects.Where(ssfObj => ssfObj.IsSelected).ToList();
                foreach (var ssfObj in selectedSSFObjects.Where(obj => SendSSFObjectBackwardCommand.CanExecute(obj)))
                {
                    SendSSFObjectBackwardCommand.Execute(ssfObj);
                }
            }
            catch (Exception ex)
            {
                _messageService.ShowError(ex.Message);
            }
            UndoRedoManager.EndUndoGroup();
        }

        private bool SendSelectedSSFObjectsBackwardCommand_CanExecute(object parameter)
        {
            // Same enablement rule as sending to the back: two or more objects and the bottom one
            // not selected.
            var selectedSSFObjects = Markup.SSFObjects.Where(ssfObj => ssfObj.IsSelected);
            return Markup.SSFObjects.Count > 1 && !selectedSSFObjects.Contains(Markup.SSFObjects.First());
        }
        #endregion

        #region SendSSFObjectBackwardCommand
        /// <summary>
        /// Per-object step used by the backward group command; private like the send-to-back step.
        /// </summary>
        private DelegateCommand<SSFObject> SendSSFObjectBackwardCommand
        {
            get
            {
                if (_sendSSFObjectBackwardCommand == null)
                {
                    _sendSSFObjectBackwardCommand = new DelegateCommand<SSFObject>(SendSSFObjectBackwardCommand_Execute, SendSSFObjectBackwardCommand_CanExecute);
                }
                return _sendSSFObjectBackwardCommand;
            }
        }

        /// <summary>
        /// Swaps obj with its lower neighbour. For example, obj at index 3 is removed, and
        /// inserting at 2 places it below the object that was at 2, which shifts up to 3.
        /// </summary>
        private void SendSSFObjectBackwardCommand_Execute(SSFObject obj)
        {
            var objIndex = Markup.SSFObjects.IndexOf(obj);
            Markup.SSFObjects.RemoveAt(objIndex);
            // objIndex - 1 is taken after the removal, which is only valid because CanExecute
            // guarantees objIndex is at least 1; index 0 would give an insert position of -1.
            Markup.SSFObjects.Insert(objIndex - 1, obj);
        }

        private bool SendSSFObjectBackwardCommand_CanExecute(SSFObject obj)
        {
            // Same bound as the send-to-back step: the object must be in the collection and not
            // already at the bottom.
            return Markup.SSFObjects.IndexOf(obj) > 0;
        }
        #endregion

        #region BringSelectedSSFObjectsForwardCommand
        /// <summary>
        /// Created on first access and cached in its backing field, like the other command
        /// properties here.
        /// </summary>
        public DelegateCommand<object> BringSelectedSSFObjectsForwardCommand
        {
            get
            {
                if (_bringSelectedSSFObjectsForwardCommand == null)
                {
                    _bringSelectedSSFObjectsForwardCommand = new DelegateCommand<object>(BringSelectedSSFObjectsForwardCommand_Execute, BringSelectedSSFObjectsForwardCommand_CanExecute);
                }
                return _bringSelectedSSFObjectsForwardCommand;
            }
        }
        #endregion
        #endregion //Command Properties & Methods
    }
}
