/*
 * Applies a line pattern, line width, cloud arc radius, start or end line ending, or font family
 * to every selected annotation of a matching type in Markup.SSFObjects. Each property has two
 * commands that work as a pair. A per-annotation command writes one value from the view model's
 * matching Selected* property onto a single annotation, and only when that value differs. A
 * selection-wide command finds the selected annotations of the right type, keeps those the
 * per-annotation command accepts, and runs it on each between BeginUndoGroup and EndUndoGroup.
 * Commands are created on first access and cached in backing fields, so every binding shares one
 * instance.
 */
using System;
using System.Linq;

using Pellenex.SnapnSend.Infrastructure.Models;
using Pellenex.SnapnSend.Infrastructure.UndoRedo;
using Pellenex.SnapnSendLib.ViewModel;

using Microsoft.Practices.Composite.Presentation.Commands;
using Microsoft.Practices.Composite.Logging;

namespace Pellenex.SnapnSend.Modules.Editor.ViewModels
{
    public partial class MarkupItemEditViewModel : ViewModelBase, IDisposable
    {
        #region Commands for Change all SELECTED Markup Item

        #region ChangeLinePattern

        /// <summary>
        /// Selection-wide line pattern command for ShapeAnnotation items. It is built on first read
        /// and the cached instance is returned from then on, so the CanExecute handler stays tied
        /// to one object.
        /// </summary>
        public DelegateCommand<object> ChangeSelectedAnnotationsLinePatternCommand
        {
            get
            {
                if (_changeSelectedAnnotationsLinePatternCommand == null)
                {
                    _changeSelectedAnnotationsLinePatternCommand = new DelegateCommand<object>(ChangeSelectedAnnotationsLinePattern_Execute, ChangeSelectedAnnotationsLinePattern_CanExecute);
                }
                return _changeSelectedAnnotationsLinePatternCommand;
            }
        }
        /// <summary>
        /// Opens an undo group, then runs the single-annotation pattern command on each selected
        /// ShapeAnnotation whose pattern differs from SelectedLinePattern. The group is closed
        /// after the try/catch, so it is still closed when a change throws.
        /// </summary>
        private void ChangeSelectedAnnotationsLinePattern_Execute(object parameter)
        {
            UndoRedoManager.BeginUndoGroup();
            try
            {
                // Reusing ChangeAnnotationLinePaternCommand.CanExecute as the filter skips
                // annotations that already carry the pattern, so no assignment is made for them.
                // For example, three selected shapes with patterns A, B and B, and
                // SelectedLinePattern B, lead to a single assignment on the first shape.
                foreach (ShapeAnnotation SelectedShapeAnnotation in Markup.SSFObjects.Where(ssfObj => ssfObj is ShapeAnnotation && ssfObj.IsSelected).Select(ssfObj => ssfObj as ShapeAnnotation).Where(annotation => ChangeAnnotationLinePaternCommand.CanExecute(annotation)))
                {
                    ChangeAnnotationLinePaternCommand.Execute(SelectedShapeAnnotation);
                }
            }
            catch (Exception ex)
            {
                // The exception is shown to the user instead of propagating. The loop stops at the
                // failing annotation, and annotations handled before it keep their new pattern.
                _messageService.ShowError(ex.Message);
            }
            UndoRedoManager.EndUndoGroup();
        }
        /// <summary>
        /// True when at least one selected ShapeAnnotation exists, even if all of them already
        /// match SelectedLinePattern. In that case Execute still opens and closes an undo group
        /// with no changes inside it.
        /// </summary>
        private bool ChangeSelectedAnnotationsLinePattern_CanExecute(object parameter)
        {
            return Markup.SSFObjects.Where(ssfObj => ssfObj is ShapeAnnotation && ssfObj.IsSelected).Select(ssfObj => ssfObj as ShapeAnnotation).Count() > 0;
        }

        #endregion

        #region ChangeLinePattern

        /// <summary>
        /// Per-annotation pattern command, taking the ShapeAnnotation directly as its parameter.
        /// The selection-wide command calls it in code, and it can also be bound on its own.
        /// </summary>
        public DelegateCommand<ShapeAnnotation> ChangeAnnotationLinePaternCommand
        {
            get
            {
                if (_changeAnnotationLinePatternCommand == null)
                {
                    _changeAnnotationLinePatternCommand = new DelegateCommand<ShapeAnnotation>(ChangeAnnotationLinePattern_Execute, ChangeAnnotationLinePattern_CanExecute);
                }
                return _changeAnnotationLinePatternCommand;
            }
        }
        /// <summary>
        /// Writes SelectedLinePattern into the annotation's LineStyle. A null parameter does
        /// nothing.
        /// </summary>
        private void ChangeAnnotationLinePattern_Execute(ShapeAnnotation shapeAnnotation)
        {
            if (shapeAnnotation != null)
            {
                shapeAnnotation.LineStyle.Pattern = SelectedLinePattern;
            }
        }
        /// <summary>
        /// False for null and for an annotation whose LineStyle.Pattern already equals
        /// SelectedLinePattern. This is the equality test that the selection-wide filter relies on.
        /// </summary>
        private bool ChangeAnnotationLinePattern_CanExecute(ShapeAnnotation shapeAnnotation)
        {
            return (shapeAnnotation != null && shapeAnnotation.LineStyle.Pattern != SelectedLinePattern);
        }
        #endregion

        #region ChangeLineWidth

        /// <summary>
        /// Selection-wide line width command, cached in its backing field the same way as the
        /// pattern command.
        /// </summary>
        public DelegateCommand<object> ChangeSelectedAnnotationsLineWidthCommand
        {
            get
            {
                if (_changeSelectedAnnotationsLineWidthCommand == null)
                {
                    _changeSelectedAnnotationsLineWidthCommand = new DelegateCommand<object>(ChangeSelectedAnnotationsLineWidth_Execute, ChangeSelectedAnnotationsLineWidth_CanExecute);
                }
                return _changeSelectedAnnotationsLineWidthCommand;
            }
        }
        /// <summary>
        /// Same flow as the pattern version, but it compares and writes LineStyle.Width against
        /// SelectedLineWidth.
        /// </summary>
        private void ChangeSelectedAnnotationsLineWidth_Execute(object parameter)
        {
            UndoRedoManager.BeginUndoGroup();
            try
            {
                // Example: selected widths 2, 4 and 4 with SelectedLineWidth 4. Only the shape
                // with width 2 passes CanExecute, so one width is assigned inside the group.
                foreach (ShapeAnnotation SelectedShapeAnnotation in Markup.SSFObjects.Where(ssfObj => ssfObj is ShapeAnnotation && ssfObj.IsSelected).Select(ssfObj => ssfObj as ShapeAnnotation).Where(annotation => ChangeAnnotationLineWidthCommand.CanExecute(annotation)))
                {
                    ChangeAnnotationLineWidthCommand.Execute(SelectedShapeAnnotation);
                }
            }
            catch (Exception ex)
            {
                // Annotations widened before a failure keep their new width, since no rollback
                // happens here.
                _messageService.ShowError(ex.Message);
            }
            UndoRedoManager.EndUndoGroup();
        }
        /// <summary>
        /// Depends only on whether a selected ShapeAnnotation exists. It ignores their current
        /// widths and never reads the parameter.
        /// </summary>
        private bool ChangeSelectedAnnotationsLineWidth_CanExecute(object parameter)
        {
            return Markup.SSFObjects.Where(ssfObj => ssfObj is ShapeAnnotation && ssfObj.IsSelected).Select(ssfObj => ssfObj as ShapeAnnotation).Count() > 0;
        }

        public DelegateCommand<ShapeAnnotation> ChangeAnnotationLineWidthCommand
        {
            get
            {
                if (_changeAnnotationLineWidthCommand == null)
                {
                    _changeAnnotationLineWidthCommand = new DelegateCommand<ShapeAnnotation>(ChangeAnnotationLineWidth_Execute, ChangeAnnotationLineWidth_CanExecute);
                }
                return _changeAnnotationLineWidthCommand;
            }
        }
        /// <summary>
        /// Null input is ignored. Otherwise SelectedLineWidth is written into LineStyle.Width.
        /// </summary>
        private void ChangeAnnotationLineWidth_Execute(ShapeAnnotation shapeAnnotation)
        {
            if (shapeAnnotation != null)
            {
                shapeAnnotation.LineStyle.Width = SelectedLineWidth;
            }
        }
        /// <summary>
        /// The width is compared with !=, so an annotation already at SelectedLineWidth is reported
        /// as not executable and left untouched.
        /// </summary>
        private bool ChangeAnnotationLineWidth_CanExecute(ShapeAnnotation shapeAnnotation)
        {
            return (shapeAnnotation != null && shapeAnnotation.LineStyle.Width != SelectedLineWidth);
        }
        #endregion

        #region ChangeCloudSegmentRadius

        /// <summary>
        /// Selection-wide cloud radius command. Unlike the line commands, it selects
        /// CloudAnnotation items.
        /// </summary>
        public DelegateCommand<object> ChangeSelectedAnnotationsCloudSegmentRadiusCommand
        {
            get
            {
                if (_changeSelectedAnnotationsCloudSegmentRadiusCommand == null)
                {
                    _changeSelectedAnnotationsCloudSegmentRadiusCommand = new DelegateCommand<object>(ChangeSelectedAnnotationsCloudSegmentRadius_Execute, ChangeSelectedAnnotationsCloudSegmentRadius_CanExecute);
                }
                return _changeSelectedAnnotationsCloudSegmentRadiusCommand;
            }
        }
        /// <summary>
        /// Sets ArcRadius on each selected CloudAnnotation whose radius differs from
        /// SelectedCloudSegmentRadius, all within one undo group.
        /// </summary>
        private void ChangeSelectedAnnotationsCloudSegmentRadius_Execute(object parameter)
        {
            UndoRedoManager.BeginUndoGroup();
            try
            {
                // The type test and the `as` cast use the same type, so every item reaching the
                // loop is a non-null CloudAnnotation.
                foreach (CloudAnnotation SelectedCloudAnnotation in Markup.SSFObjects.Where(ssfObj => ssfObj is CloudAnnotation && ssfObj.IsSelected).Select(ssfObj => ssfObj as CloudAnnotation).Where(annotation => ChangeAnnotationCloudSegmentRadiusCommand.CanExecute(annotation)))
                {
                    ChangeAnnotationCloudSegmentRadiusCommand.Execute(SelectedCloudAnnotation);
                }
            }
            catch (Exception ex)
            {
                _messageService.ShowError(ex.Message);
            }
            UndoRedoManager.EndUndoGroup();
        }
        /// <summary>
        /// Enabled as soon as one selected CloudAnnotation exists. Other selected objects do not
        /// count.
        /// </summary>
        private bool ChangeSelectedAnnotationsCloudSegmentRadius_CanExecute(object parameter)
        {
            return Markup.SSFObjects.Where(ssfObj => ssfObj is CloudAnnotation && ssfObj.IsSelected).Select(ssfObj => ssfObj as CloudAnnotation).Count() > 0;
        }

        public DelegateCommand<CloudAnnotation> ChangeAnnotationCloudSegmentRadiusCommand
        {
            get
            {
                if (_changeAnnotationCloudSegmentRadiusCommand == null)
                {
                    _changeAnnotationCloudSegmentRadiusCommand = new DelegateCommand<CloudAnnotation>(ChangeAnnotationCloudSegmentRadius_Execute, ChangeAnnotationCloudSegmentRadius_CanExecute);
                }
                return _changeAnnotationCloudSegmentRadiusCommand;
            }
        }
        /// <summary>
        /// Assigns SelectedCloudSegmentRadius to ArcRadius. Null input is a no-op.
        /// </summary>
        private void ChangeAnnotationCloudSegmentRadius_Execute(CloudAnnotation cloudAnnotation)
        {
            if (cloudAnnotation != null)
            {
                cloudAnnotation.ArcRadius = SelectedCloudSegmentRadius;
            }
        }
        /// <summary>
        /// False when the radius already equals SelectedCloudSegmentRadius, which keeps unchanged
        /// clouds out of the undo group.
        /// </summary>
        private bool ChangeAnnotationCloudSegmentRadius_CanExecute(CloudAnnotation cloudAnnotation)
        {
            return (cloudAnnotation != null && cloudAnnotation.ArcRadius != SelectedCloudSegmentRadius);
        }
        #endregion

        #region ChangeLineEndingAtStart

        /// <summary>
        /// Selection-wide start line ending command. It works only on PolyLineAnnotation items and
        /// passes over other selected types.
        /// </summary>
        public DelegateCommand<object> ChangeSelectedAnnotationsLineEndingAtStartCommand
        {
            get
            {
                if (_changeSelectedAnnotationsLineEndingAtStartCommand == null)
                {
                    _changeSelectedAnnotationsLineEndingAtStartCommand = new DelegateCommand<object>(ChangeSelectedAnnotationsLineEndingAtStart_Execute, ChangeSelectedAnnotationsLineEndingAtStart_CanExecute);
                }
                return _changeSelectedAnnotationsLineEndingAtStartCommand;
            }
        }
        /// <summary>
        /// Writes SelectedLineEndingAtStart onto each selected polyline that has a different start
        /// ending, inside one undo group.
        /// </summary>
        private void ChangeSelectedAnnotationsLineEndingAtStart_Execute(object parameter)
        {
            UndoRedoManager.BeginUndoGroup();
            try
            {
                // Only the start ending is compared, so a polyline whose end ending differs is
                // still skipped when its start already matches.
                foreach (PolyLineAnnotation SelectedPolyLineAnnotation in Markup.SSFObjects.Where(ssfObj => ssfObj is PolyLineAnnotation && ssfObj.IsSelected).Select(ssfObj => ssfObj as PolyLineAnnotation).Where(annotation => ChangeAnnotationLineEndingAtStartCommand.CanExecute(annotation)))
                {
                    ChangeAnnotationLineEndingAtStartCommand.Execute(SelectedPolyLineAnnotation);
                }
            }
            catch (Exception ex)
            {
                // An error stops the remaining polylines from being processed. Those changed
                // earlier stay changed, and the group is still closed below.
                _messageService.ShowError(ex.Message);
            }
            UndoRedoManager.EndUndoGroup();
        }
        /// <summary>
        /// True for any selection that contains at least one PolyLineAnnotation.
        /// </summary>
        private bool ChangeSelectedAnnotationsLineEndingAtStart_CanExecute(object parameter)
        {
            return Markup.SSFObjects.Where(ssfObj => ssfObj is PolyLineAnnotation && ssfObj.IsSelected).Select(ssfObj => ssfObj as PolyLineAnnotation).Count() > 0;
        }

        public DelegateCommand<PolyLineAnnotation> ChangeAnnotationLineEndingAtStartCommand
        {
            get
            {
                if (_changeAnnotationLineEndingAtStartCommand == null)
                {
                    _changeAnnotationLineEndingAtStartCommand = new DelegateCommand<PolyLineAnnotation>(ChangeAnnotationLineEndingAtStart_Execute, ChangeAnnotationLineEndingAtStart_CanExecute);
                }
                return _changeAnnotationLineEndingAtStartCommand;
            }
        }
        /// <summary>
        /// Sets only LineEndingAtStart and leaves LineEndingAtEnd as it was.
        /// </summary>
        private void ChangeAnnotationLineEndingAtStart_Execute(PolyLineAnnotation lineAnnotation)
        {
            if (lineAnnotation != null)
            {
                lineAnnotation.LineEndingAtStart = SelectedLineEndingAtStart;
            }
        }
        /// <summary>
        /// Guards against null and against assigning a value equal to the current
        /// LineEndingAtStart.
        /// </summary>
        private bool ChangeAnnotationLineEndingAtStart_CanExecute(PolyLineAnnotation lineAnnotation)
        {
            return (lineAnnotation != null && lineAnnotation.LineEndingAtStart != SelectedLineEndingAtStart);
        }
        #endregion

        #region ChangeLineEndingAtEnd

        /// <summary>
        /// Selection-wide end line ending command. It mirrors the start version but reads and
        /// writes LineEndingAtEnd.
        /// </summary>
        public DelegateCommand<object> ChangeSelectedAnnotationsLineEndingAtEndCommand
        {
            get
            {
                if (_changeSelectedAnnotationsLineEndingAtEndCommand == null)
                {
                    _changeSelectedAnnotationsLineEndingAtEndCommand = new DelegateCommand<object>(ChangeSelectedAnnotationsLineEndingAtEnd_Execute, ChangeSelectedAnnotationsLineEndingAtEnd_CanExecute);
                }
                return _changeSelectedAnnotationsLineEndingAtEndCommand;
            }
        }
        /// <summary>
        /// Runs the single-annotation end ending command on each selected polyline it accepts,
        /// grouped for undo.
        /// </summary>
        private void ChangeSelectedAnnotationsLineEndingAtEnd_Execute(object parameter)
        {
            UndoRedoManager.BeginUndoGroup();
            try
            {
                // The filter asks ChangeAnnotationLineEndingAtEndCommand, so polylines already
                // ending in SelectedLineEndingAtEnd are passed over.
                foreach (PolyLineAnnotation SelectedPolyLineAnnotation in Markup.SSFObjects.Where(ssfObj => ssfObj is PolyLineAnnotation && ssfObj.IsSelected).Select(ssfObj => ssfObj as PolyLineAnnotation).Where(annotation => ChangeAnnotationLineEndingAtEndCommand.CanExecute(annotation)))
                {
                    ChangeAnnotationLineEndingAtEndCommand.Execute(SelectedPolyLineAnnotation);
                }
            }
            catch (Exception ex)
            {
                _messageService.ShowError(ex.Message);
            }
            UndoRedoManager.EndUndoGroup();
        }
        /// <summary>
        /// Enabled whenever a PolyLineAnnotation is selected, whatever its current end ending.
        /// </summary>
        private bool ChangeSelectedAnnotationsLineEndingAtEnd_CanExecute(object parameter)
        {
            return Markup.SSFObjects.Where(ssfObj => ssfObj is PolyLineAnnotation && ssfObj.IsSelected).Select(ssfObj => ssfObj as PolyLineAnnotation).Count() > 0;
        }

        public DelegateCommand<PolyLineAnnotation> ChangeAnnotationLineEndingAtEndCommand
        {
            get
            {
                if (_changeAnnotationLineEndingAtEndCommand == null)
                {
                    _changeAnnotationLineEndingAtEndCommand = new DelegateCommand<PolyLineAnnotation>(ChangeAnnotationLineEndingAtEnd_Execute, ChangeAnnotationLineEndingAtEnd_CanExecute);
                }
                return _changeAnnotationLineEndingAtEndCommand;
            }
        }
        /// <summary>
        /// Assigns SelectedLineEndingAtEnd. Null input is ignored.
        /// </summary>
        private void ChangeAnnotationLineEndingAtEnd_Execute(PolyLineAnnotation lineAnnotation)
        {
            if (lineAnnotation != null)
            {
                lineAnnotation.LineEndingAtEnd = SelectedLineEndingAtEnd;
            }
        }
        /// <summary>
        /// The end-only comparison lets the start and end commands run independently on the same
        /// polyline.
        /// </summary>
        private bool ChangeAnnotationLineEndingAtEnd_CanExecute(PolyLineAnnotation lineAnnotation)
        {
            return (lineAnnotation != null && lineAnnotation.LineEndingAtEnd != SelectedLineEndingAtEnd);
        }

        #endregion //ChangeLineEndingAtEnd

        #region ChangeFontFamily

        /// <summary>
        /// Selection-wide font family command for TextAnnotation items, cached in its backing
        /// field.
        /// </summary>
        public DelegateCommand<object> ChangeSelectedAnnotationsFontFamilyCommand
        {
            get
            {
                if (_changeSelectedAnnotationsFontFamilyCommand == null)
                {
                    _changeSelectedAnnotationsFontFamilyCommand = new DelegateCommand<object>(ChangeSelectedAnnotationsFontFamily_Execute, ChangeSelectedAnnotationsFontFamily_CanExecute);
                }
                return _changeSelectedAnnotationsFontFamilyCommand;
            }
        }
        /// <summary>
        /// Applies the per-annotation font family command to each selected TextAnnotation it
        /// accepts, between BeginUndoGroup and EndUndoGroup.
        /// </summary>
        private void ChangeSelectedAnnotationsFontFamily_Execute(object parameter)
        {
            UndoRedoManager.BeginUndoGroup();
            try
            {
                // Items are chosen by TextAnnotation type and IsSelected, then filtered through
                // ChangeAnnotationFontFamilyCommand.CanExecute before being changed.
                foreach (TextAnnotation SelectedText in Markup.SSFObjects.Where(ssfObj => ssfObj is TextAnnotation && ssfObj.IsSelected).Select(ssfObj => ssfObj as TextAnnotation).Where(annotation => ChangeAnnotationFontFamilyCommand.CanExecute(annotation)))
                {
                    ChangeAnnotationFontFamilyCommand.Execute(SelectedText);
                }
            }
            catch (Exception ex)
            {
                // The message is reported and the exception goes no further, so the EndUndoGroup
                // call below still runs.
                _messageService.ShowError(ex.Message);
            }
            UndoRedoManager.EndUndoGroup();
        }

        #endregion //ChangeFontFamily

        #endregion //Commands for Change all SELECTED Markup Item
    }
}
