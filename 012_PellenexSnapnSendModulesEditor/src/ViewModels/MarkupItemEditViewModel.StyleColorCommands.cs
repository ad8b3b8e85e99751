/*
 * Holds the commands that either copy the current style selections into Settings.Default as
 * defaults or apply one selected border, line or highlight value to the selected annotations in
 * Markup.SSFObjects. Each batch command filters the selected objects of one annotation type, keeps
 * those whose per-annotation command says CanExecute, and executes that command for each. The
 * whole batch runs between BeginUndoGroup and EndUndoGroup, so it is grouped as one undo step. The
 * per-annotation commands compare the annotation's current value with the selection, so items that
 * already match are skipped. Every command is built on first access and cached in a backing field.
 */
using Microsoft.Practices.Composite.Presentation.Commands;
using Pellenex.SnapnSend.Infrastructure;
using Pellenex.SnapnSend.Infrastructure.Models;
using Pellenex.SnapnSend.Infrastructure.Properties;
using Pellenex.SnapnSend.Infrastructure.UndoRedo;
using Pellenex.SnapnSend.Modules.Editor.Views;
using Pellenex.SnapnSendLib;
using Pellenex.SnapnSendLib.Services;
using Pellenex.SnapnSendLib.ViewModel;
using System;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Media;
namespace Pellenex.SnapnSend.Modules.Editor.ViewModels
{
	public partial class MarkupItemEditViewModel : ViewModelBase, IDisposable
	{
        #region SetDefaultToolStyleCommand
        /// <summary>
        /// Writes the six current tool selections into Settings.Default. The two colors are stored
        /// through Clone() rather than by assigning the selected objects directly.
        /// </summary>
        private void SetDefaultToolStyleCommand_Execute(object parameter)
        {
            Settings.Default.LineWidth = SelectedLineWidth;
            Settings.Default.LinePattern = SelectedLinePattern;
            Settings.Default.LineColor = SelectedLineColor.Clone();
            Settings.Default.LineEndingAtStart = SelectedLineEndingAtStart;
            Settings.Default.LineEndingAtEnd = SelectedLineEndingAtEnd;
            Settings.Default.HighlightColor = SelectedHighlightColor.Clone();
        }
        /// <summary>
        /// Enabled when at least one of the six settings differs from its selection. If all six
        /// already match, the command is disabled. HighlightColor is part of the tool style here,
        /// not of the font style.
        /// </summary>
        private bool SetDefaultToolStyleCommand_CanExecute(object parameter)
        {
            return (Settings.Default.LineWidth != SelectedLineWidth ||
                Settings.Default.LinePattern != SelectedLinePattern ||
                Settings.Default.LineColor != SelectedLineColor ||
                Settings.Default.LineEndingAtStart != SelectedLineEndingAtStart ||
                Settings.Default.LineEndingAtEnd != SelectedLineEndingAtEnd ||
                Settings.Default.HighlightColor != SelectedHighlightColor);
        }
        #endregion
        #region SetDefaultFontStyleCommands
        /// <summary>
        /// Lazily creates the command and caches it in the backing field. Every get after the first
        /// returns the same instance, so bindings and any CanExecute requery refer to one command
        /// object.
        /// </summary>
        public DelegateCommand<object> SetDefaultFontStyleCommand
        {
            get
            {
                if (_setDefaultFontStyleCommand == null)
                    _setDefaultFontStyleCommand = new DelegateCommand<object>(SetDefaultFontStyleCommand_Execute, SetDefaultFontStyleCommand_CanExecute);
                return _setDefaultFontStyleCommand;
            }
        }
        /// <summary>
        /// Font counterpart of the tool-style default: it writes family, color, size and background
        /// color into Settings.Default. The two colors are stored through Clone(), as in the
        /// tool-style version.
        /// </summary>
        private void SetDefaultFontStyleCommand_Execute(object parameter)
        {
            Settings.Default.FontFamily = SelectedFontFamily;
            Settings.Default.FontColor = SelectedFontColor.Clone();
            Settings.Default.FontSize = SelectedFontSize;            
            Settings.Default.FontBackgroundColor = SelectedFontBackgroundColor.Clone();
        }
        /// <summary>
        /// True when any of the four font settings differs from the current selection. When all
        /// four match, there is nothing to save and the command is disabled.
        /// </summary>
        private bool SetDefaultFontStyleCommand_CanExecute(object parameter)
        {
            return (Settings.Default.FontFamily != SelectedFontFamily ||
                Settings.Default.FontColor != SelectedFontColor ||
                Settings.Default.FontSize != SelectedFontSize ||               
                Settings.Default.FontBackgroundColor != SelectedFontBackgroundColor);
        }
        #endregion
        #region ChangeSelectedAnnotationsBorderPatternCommands
        /// <summary>
        /// Batch command that applies SelectedBorderPattern to every selected TextAnnotation. It
        /// delegates each single change to ChangeAnnotationBorderPaternCommand.
        /// </summary>
        public DelegateCommand<object> ChangeSelectedAnnotationsBorderPatternCommand
        {
            get
            {
                if (_changeSelectedAnnotationsBorderPatternCommand == null)
                    _changeSelectedAnnotationsBorderPatternCommand = new DelegateCommand<object>(ChangeSelectedAnnotationsBorderPattern_Execute, ChangeSelectedAnnotationsBorderPattern_CanExecute);
                return _changeSelectedAnnotationsBorderPatternCommand;
            }
        }
        private void ChangeSelectedAnnotationsBorderPattern_Execute(object parameter)
        {
            // Opens the undo group before any annotation changes, so each change made in the loop
            // belongs to one group.
            UndoRedoManager.BeginUndoGroup();
            // Exceptions from the loop are caught and shown to the user instead of propagating.
            // Changes made before the failure stay in the undo group.
            try
            {
                // The pipeline keeps objects that are both TextAnnotation and selected, casts
                // them, and then drops any for which CanExecute is false. For example, with three
                // selected text annotations where one already has SelectedBorderPattern, Execute
                // runs on only two of them.
                foreach (TextAnnotation ta in Markup.SSFObjects.Where(ssfObj => ssfObj is TextAnnotation && ssfObj.IsSelected).Select(ssfObj => ssfObj as TextAnnotation).Where(annotation => ChangeAnnotationBorderPaternCommand.CanExecute(annotation)))
                    ChangeAnnotationBorderPaternCommand.Execute(ta);
            }
            catch (Exception ex)
            {
                _messageService.ShowError(ex.Message);
            }
            // Because the exception is caught above, this line is reached after both a normal loop
            // and a failed one, so the group opened at the start is closed.
            UndoRedoManager.EndUndoGroup();
        }
        private bool ChangeSelectedAnnotationsBorderPattern_CanExecute(object parameter)
        {
            // Enabled when at least one TextAnnotation is selected, even if all of them already
            // have the chosen pattern. In that case Execute runs but changes nothing.
            return Markup.SSFObjects.Where(ssfObj => ssfObj is TextAnnotation && ssfObj.IsSelected).Select(ssfObj => ssfObj as TextAnnotation).Count() > 0;
        }
        /// <summary>
        /// Per-annotation command typed to TextAnnotation. The batch command above calls it, and it
        /// can also be invoked directly for a single annotation.
        /// </summary>
        public DelegateCommand<TextAnnotation> ChangeAnnotationBorderPaternCommand
        {
            get
            {
                if (_changeAnnotationBorderPatternCommand == null)
                    _changeAnnotationBorderPatternCommand = new DelegateCommand<TextAnnotation>(ChangeAnnotationBorderPattern_Execute, ChangeAnnotationBorderPattern_CanExecute);
                return _changeAnnotationBorderPatternCommand;
            }
        }
        private void ChangeAnnotationBorderPattern_Execute(TextAnnotation textAnnotation)
        {
            // The null check is repeated here because Execute can be called without CanExecute
            // having been checked first.
            if (textAnnotation != null)
                textAnnotation.BorderStyle.Pattern = SelectedBorderPattern;
        }
        private bool ChangeAnnotationBorderPattern_CanExecute(TextAnnotation textAnnotation)
        {
            // False for a null annotation or one whose pattern already equals
            // SelectedBorderPattern, which keeps unchanged annotations out of the batch loop.
            return (textAnnotation != null && textAnnotation.BorderStyle.Pattern != SelectedBorderPattern);
        }
        #endregion
        #region ChangeSelectedAnnotationsBorderWidthCommands
        /// <summary>
        /// Batch command that applies SelectedBorderWidth to the selected text annotations,
        /// following the same structure as the border-pattern command.
        /// </summary>
        public DelegateCommand<object> ChangeSelectedAnnotationsBorderWidthCommand
        {
            get
            {
                if (_changeSelectedAnnotationsBorderWidthCommand == null)
                    _changeSelectedAnnotationsBorderWidthCommand = new DelegateCommand<object>(ChangeSelectedAnnotationsBorderWidth_Execute, ChangeSelectedAnnotationsBorderWidth_CanExecute);
                return _changeSelectedAnnotationsBorderWidthCommand;
            }
        }
        private void ChangeSelectedAnnotationsBorderWidth_Execute(object parameter)
        {
            // The undo-group and error handling work the same way as in the pattern command: the
            // group always closes, and the exception message is shown to the user.
            UndoRedoManager.BeginUndoGroup();
            try
            {
                // Only selected text annotations whose width differs from SelectedBorderWidth
                // reach Execute.
                foreach (TextAnnotation ta in Markup.SSFObjects.Where(ssfObj => ssfObj is TextAnnotation && ssfObj.IsSelected).Select(ssfObj => ssfObj as TextAnnotation).Where(annotation => ChangeAnnotationBorderWidthCommand.CanExecute(annotation)))
                    ChangeAnnotationBorderWidthCommand.Execute(ta);
            }
            catch (Exception ex)
            {
                _messageService.ShowError(ex.Message);
            }
            UndoRedoManager.EndUndoGroup();
        }
        private bool ChangeSelectedAnnotationsBorderWidth_CanExecute(object parameter)
        {

            // Checks only that a TextAnnotation is selected, not whether any of them actually
            // needs a width change.
            return Markup.SSFObjects.Where(ssfObj => ssfObj is TextAnnotation && ssfObj.IsSelected).Select(ssfObj => ssfObj as TextAnnotation).Count() > 0;
        }

        public DelegateCommand<TextAnnotation> ChangeAnnotationBorderWidthCommand
        {
            get
            {
                if (_changeAnnotationBorderWidthCommand == null)
                    _changeAnnotationBorderWidthCommand = new DelegateCommand<TextAnnotation>(ChangeAnnotationBorderWidth_Execute, ChangeAnnotationBorderWidth_CanExecute);
                return _changeAnnotationBorderWidthCommand;
            }
        }
        private void ChangeAnnotationBorderWidth_Execute(TextAnnotation textAnnotation)
        {
            // Sets the width on the annotation's existing BorderStyle rather than replacing the
            // BorderStyle.
            if (textAnnotation != null)
                textAnnotation.BorderStyle.Width = SelectedBorderWidth;
        }
        private bool ChangeAnnotationBorderWidth_CanExecute(TextAnnotation textAnnotation)
        {
            // For example, if the annotation's width equals SelectedBorderWidth, this returns
            // false and the batch loop skips that annotation.
            return (textAnnotation != null && textAnnotation.BorderStyle.Width != SelectedBorderWidth);
        }
        #endregion
        #region ChangeSelectedAnnotationsBorderColorCommands
        public DelegateCommand<object> ChangeSelectedAnnotationsBorderColorCommand
        {
            get
            {
                if (_changeSelectedAnnotationsBorderColorCommand == null)
                    _changeSelectedAnnotationsBorderColorCommand = new DelegateCommand<object>(ChangeSelectedAnnotationsBorderColor_Execute, ChangeSelectedAnnotationsBorderColor_CanExecute);
                return _changeSelectedAnnotationsBorderColorCommand;
            }
        }
        /// <summary>
        /// Batch command that applies SelectedBorderColor to the selected text annotations, with
        /// one undo group and error reporting as in the batch commands above.
        /// </summary>
        private void ChangeSelectedAnnotationsBorderColor_Execute(object parameter)
        {
            UndoRedoManager.BeginUndoGroup();
            try
            {
                foreach (TextAnnotation ta in Markup.SSFObjects.Where(ssfObj => ssfObj is TextAnnotation && ssfObj.IsSelected).Select(ssfObj => ssfObj as TextAnnotation).Where(annotation => ChangeAnnotationBorderColorCommand.CanExecute(annotation)))
                    ChangeAnnotationBorderColorCommand.Execute(ta);
            }
            catch (Exception ex)
            {
                _messageService.ShowError(ex.Message);
            }
            UndoRedoManager.EndUndoGroup();
        }
        private bool ChangeSelectedAnnotationsBorderColor_CanExecute(object parameter)
        {
            // Enabled whenever a TextAnnotation is selected, even when SelectedBorderColor is
            // null. In that case the per-annotation CanExecute rejects every item, so nothing
            // changes.
            return Markup.SSFObjects.Where(ssfObj => ssfObj is TextAnnotation && ssfObj.IsSelected).Select(ssfObj => ssfObj as TextAnnotation).Count() > 0;
        }
        public DelegateCommand<TextAnnotation> ChangeAnnotationBorderColorCommand
        {
            get
            {
                if (_changeAnnotationBorderColorCommand == null)
                    _changeAnnotationBorderColorCommand = new DelegateCommand<TextAnnotation>(ChangeAnnotationBorderColor_Execute, ChangeAnnotationBorderColor_CanExecute);
                return _changeAnnotationBorderColorCommand;
            }
        }
        private void ChangeAnnotationBorderColor_Execute(TextAnnotation textAnnotation)
        {
            // Assigns a newly constructed Models.Color built from SelectedBorderColor's A, R, G
            // and B values, rather than assigning the selected color instance itself.
            if (textAnnotation != null && SelectedBorderColor != null)
                textAnnotation.BorderColor = new Pellenex.SnapnSend.Infrastructure.Models.Color(SelectedBorderColor.A, SelectedBorderColor.R, SelectedBorderColor.G, SelectedBorderColor.B);
        }
        private bool ChangeAnnotationBorderColor_CanExecute(TextAnnotation textAnnotation)
        {
            // Adds a null check on the selection, so no annotation is changed while no border
            // color is selected.
            return (textAnnotation != null && SelectedBorderColor != null && textAnnotation.BorderColor != SelectedBorderColor);
        }
        #endregion

        #region ChangeSelectedAnnotationsLineColorCommands
        public DelegateCommand<object> ChangeSelectedAnnotationsLineColorCommand
        {
            get
            {
                if (_changeSelectedAnnotationsLineColorCommand == null)
                    _changeSelectedAnnotationsLineColorCommand = new DelegateCommand<object>(ChangeSelectedAnnotationsLineColor_Execute, ChangeSelectedAnnotationsLineColor_CanExecute);
                return _changeSelectedAnnotationsLineColorCommand;
            }
        }
        /// <summary>
        /// Same batch pattern as the border commands, but it works on selected ShapeAnnotation
        /// objects and their LineColor.
        /// </summary>
        private void ChangeSelectedAnnotationsLineColor_Execute(object parameter)
        {
            UndoRedoManager.BeginUndoGroup();
            try
            {
                // Only ShapeAnnotation objects are considered, so selected text or highlight
                // annotations are left alone by this command.
                foreach (ShapeAnnotation sa in Markup.SSFObjects.Where(ssfObj => ssfObj is ShapeAnnotation && ssfObj.IsSelected).Select(ssfObj => ssfObj as ShapeAnnotation).Where(annotation => ChangeAnnotationLineColorCommand.CanExecute(annotation)))
                    ChangeAnnotationLineColorCommand.Execute(sa);
            }
            catch (Exception ex)
            {
                _messageService.ShowError(ex.Message);
            }
            UndoRedoManager.EndUndoGroup();
        }
        private bool ChangeSelectedAnnotationsLineColor_CanExecute(object parameter)
        {
            // True when at least one ShapeAnnotation is selected, regardless of whether its line
            // color already matches.
            return Markup.SSFObjects.Where(ssfObj => ssfObj is ShapeAnnotation && ssfObj.IsSelected).Select(ssfObj => ssfObj as ShapeAnnotation).Count() > 0;
        }
        public DelegateCommand<ShapeAnnotation> ChangeAnnotationLineColorCommand
        {
            get
            {
                if (_changeAnnotationLineColorCommand == null)
                    _changeAnnotationLineColorCommand = new DelegateCommand<ShapeAnnotation>(ChangeAnnotationLineColor_Execute, ChangeAnnotationLineColor_CanExecute);
                return _changeAnnotationLineColorCommand;
            }
        }
        private void ChangeAnnotationLineColor_Execute(ShapeAnnotation shapeAnnotation)
        {
            // Builds a new Models.Color from SelectedLineColor's components and assigns it, so the
            // assigned value is a constructed object rather than the selection instance.
            if (shapeAnnotation != null && SelectedLineColor != null)
                shapeAnnotation.LineColor = new Pellenex.SnapnSend.Infrastructure.Models.Color(SelectedLineColor.A, SelectedLineColor.R, SelectedLineColor.G, SelectedLineColor.B);
        }
        private bool ChangeAnnotationLineColor_CanExecute(ShapeAnnotation shapeAnnotation)
        {
            // Skips shapes whose LineColor already equals SelectedLineColor, and every shape while
            // no line color is selected.
            return (shapeAnnotation != null && SelectedLineColor != null && shapeAnnotation.LineColor != SelectedLineColor);
        }
        #endregion
        #region ChangeSelectedAnnotationsHighlightColorCommands
        public DelegateCommand<object> ChangeSelectedAnnotationsHighlightColorCommand
        {
            get
            {
                if (_changeSelectedAnnotationsHighlightColorCommand == null)
                    _changeSelectedAnnotationsHighlightColorCommand = new DelegateCommand<object>(ChangeSelectedAnnotationsHighlightColor_Execute, ChangeSelectedAnnotationsHighlightColor_CanExecute);
                return _changeSelectedAnnotationsHighlightColorCommand;
            }
        }
        /// <summary>
        /// Batch command that applies SelectedHighlightColor to the FillColor of selected
        /// HighlightAnnotation objects, using the same undo grouping and error reporting.
        /// </summary>
        private void ChangeSelectedAnnotationsHighlightColor_Execute(object parameter)
        {
            UndoRedoManager.BeginUndoGroup();
            try
            {
                // Filters selected objects to HighlightAnnotation and keeps those whose fill
                // differs from the chosen highlight color.
                foreach (HighlightAnnotation ha in Markup.SSFObjects.Where(ssfObj => ssfObj is HighlightAnnotation && ssfObj.IsSelected).Select(ssfObj => ssfObj as HighlightAnnotation).Where(annotation => ChangeAnnotationHighlightColorCommand.CanExecute(annotation)))
                    ChangeAnnotationHighlightColorCommand.Execute(ha);
            }
            catch (Exception ex)
            {
                _messageService.ShowError(ex.Message);
            }
            UndoRedoManager.EndUndoGroup();
        }
        private bool ChangeSelectedAnnotationsHighlightColor_CanExecute(object parameter)
        {
            // Enabled whenever at least one HighlightAnnotation is selected.
            return Markup.SSFObjects.Where(ssfObj => ssfObj is HighlightAnnotation && ssfObj.IsSelected).Select(ssfObj => ssfObj as HighlightAnnotation).Count() > 0;
        }
        public DelegateCommand<HighlightAnnotation> ChangeAnnotationHighlightColorCommand
        {
            get
            {
                // This command is cached in _changeAnnotationFillColorCommand, and the null check
                // makes it created once.
                if (_changeAnnotationFillColorCommand == null)
                    _changeAnnotationFillColorCommand = new DelegateCommand<HighlightAnnotation>(ChangeAnnotationHighlightColor_Execute, ChangeAnnotationHighlightColor_CanExecute);
                return _changeAnnotationFillColorCommand;
            }
        }
        private void ChangeAnnotationHighlightColor_Execute(HighlightAnnotation highlightAnnotation)
        {
            // The selected highlight color is copied component by component into a new
            // Models.Color, which becomes the annotation's FillColor.
            if (highlightAnnotation != null && SelectedHighlightColor != null)
                highlightAnnotation.FillColor = new Pellenex.SnapnSend.Infrastructure.Models.Color(SelectedHighlightColor.A, SelectedHighlightColor.R, SelectedHighlightColor.G, SelectedHighlightColor.B);
        }
        private bool ChangeAnnotationHighlightColor_CanExecute(HighlightAnnotation highlightAnnotation)
        {
            // False for a null annotation, when no highlight color is selected, or when FillColor
            // already equals SelectedHighlightColor.
            return (highlightAnnotation != null && SelectedHighlightColor != null && highlightAnnotation.FillColor != SelectedHighlightColor);
        }
        #endregion
    }
}
