using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Windows.Media.Imaging;
using Microsoft.Practices.Composite.Presentation.Commands;
using Pellenex.SnapnSend.Infrastructure;
using Pellenex.SnapnSend.Infrastructure.GlobalEvents;
using Pellenex.SnapnSend.Infrastructure.Models;
using Pellenex.SnapnSend.Infrastructure.Properties;
using Pellenex.SnapnSend.Infrastructure.UndoRedo;
using Pellenex.SnapnSendLib;
using Pellenex.SnapnSendLib.Services;
using Pellenex.SnapnSendLib.ViewModel;
using Color = Pellenex.SnapnSend.Infrastructure.Models.Color;
using Point = Pellenex.SnapnSend.Infrastructure.Models.Point;
using Rectangle = Pellenex.SnapnSend.Infrastructure.Models.Rectangle;
using Size = Pellenex.SnapnSend.Infrastructure.Models.Size;

namespace Pellenex.SnapnSend.Modules.Editor.ViewModels
{
    public partial class MarkupItemEditViewModel : ViewModelBase, IDisposable
    {
        #region Dispose

        protected override void OnDispose()
        {
            if (!disposed)
            {
                disposed = true;
                PropertyChanged -= OnPropertyChanged;
                UndoRedoManager.UnSubscribeToUndoRedoChanged(OnUndoRedoChanged);
                if (dmlibStartupController != null) dmlibStartupController.Dispose();
            }
        }

        #endregion

        #region Change handlers

        /// <summary>
        /// A style picked in the toolbar is applied to the selected annotations (one undo step each).
        /// </summary>
        private void OnPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            DelegateCommand<object> command = null;
            switch (e.PropertyName)
            {
                case "SelectedBorderPattern": command = ChangeSelectedAnnotationsBorderPatternCommand; break;
                case "SelectedBorderWidth": command = ChangeSelectedAnnotationsBorderWidthCommand; break;
                case "SelectedBorderColor": command = ChangeSelectedAnnotationsBorderColorCommand; break;
                case "SelectedLineColor": command = ChangeSelectedAnnotationsLineColorCommand; break;
                case "SelectedHighlightColor": command = ChangeSelectedAnnotationsHighlightColorCommand; break;
                case "SelectedLinePattern": command = ChangeSelectedAnnotationsLinePatternCommand; break;
                case "SelectedLineWidth": command = ChangeSelectedAnnotationsLineWidthCommand; break;
                case "SelectedCloudSegmentRadius": command = ChangeSelectedAnnotationsCloudSegmentRadiusCommand; break;
                case "SelectedLineEndingAtStart": command = ChangeSelectedAnnotationsLineEndingAtStartCommand; break;
                case "SelectedLineEndingAtEnd": command = ChangeSelectedAnnotationsLineEndingAtEndCommand; break;
                case "SelectedFontFamily": command = ChangeSelectedAnnotationsFontFamilyCommand; break;
                case "SelectedFontSize": command = ChangeSelectedAnnotationsFontSizeCommand; break;
                case "SelectedFontColor": command = ChangeSelectedAnnotationsFontColorCommand; break;
                case "SelectedFontBackgroundColor": command = ChangeSelectedAnnotationsFontBackgroundColorCommand; break;
            }
            if (command != null && command.CanExecute(null))
            {
                command.Execute(null);
            }
        }

        /// <summary>
        /// The undo/redo stacks are those of the selected markup: only that editor follows them.
        /// </summary>
        private void OnUndoRedoChanged(object sender, EventArgs e)
        {
            if (IsSelected)
            {
                IsDirty = UndoRedoManager.UndoCount != _lastSavedUndoCount;
                UndoCommand.RaiseCanExecuteChanged();
                RedoCommand.RaiseCanExecuteChanged();
            }
        }

        /// <summary>One past the highest number labelling an annotation; 1 when none is numbered.</summary>
        private int GetNextNumberedCircleIndex()
        {
            int number = 0;
            return Markup.SSFObjects.OfType<Annotation>().Select(annotation => int.TryParse(annotation.Label, out number) ? number : 0).DefaultIfEmpty(0).Max() + 1;
        }

        #endregion

        #region Export file names and types

        public string DefaultExportFileName
        {
            get { return Markup.FileNameWithoutExtension; }
        }

        public List<FileType> SupportedExportImageFileTypes
        {
            get
            {
                return _supportedExportImageFileTypes ?? (_supportedExportImageFileTypes = GlobalConstants.Instance.SupportedImageExportFormats
                    .Select(imageFormat => new FileType(imageFormat.ToString(), Utils.GetFileExtensionForImageFormat(imageFormat))).ToList());
            }
        }

        public FileType SelectedExportImageFileType
        {
            get
            {
                string extension = Utils.GetFileExtensionForImageFormat(SelectedExportImageFormat);
                return SupportedExportImageFileTypes.FirstOrDefault(fileType => fileType.FileExtension == extension) ?? SupportedExportImageFileTypes[0];
            }
        }

        #endregion

        #region Undo / Redo

        public DelegateCommand<object> UndoCommand
        {
            get { return _undoCommand ?? (_undoCommand = new DelegateCommand<object>(parameter => UndoRedoManager.Undo(), parameter => UndoRedoManager.CanUndo)); }
        }

        public DelegateCommand<object> RedoCommand
        {
            get { return _redoCommand ?? (_redoCommand = new DelegateCommand<object>(parameter => UndoRedoManager.Redo(), parameter => UndoRedoManager.CanRedo)); }
        }

        #endregion

        #region Settings

        public DelegateCommand<object> SettingsCommand
        {
            get { return _settingsCommand ?? (_settingsCommand = new DelegateCommand<object>(parameter => _eventAggregator.GetEvent<RequestEditSettingsEvent>().Publish(null))); }
        }

        #endregion

        #region Adding images

        /// <summary>Adds the supported image files of the list, as one undo step.</summary>
        public DelegateCommand<IList<string>> AddObjectsFromFileCommand
        {
            get
            {
                return _addObjectsFromFileCommand ?? (_addObjectsFromFileCommand = new DelegateCommand<IList<string>>(
                    files =>
                    {
                        UndoRedoManager.BeginUndoGroup();
                        try
                        {
                            foreach (string file in files.Where(GlobalConstants.Instance.IsSupportedImageImportFile))
                            {
                                AddImageObjectFromFileCommand.Execute(file);
                            }
                        }
                        catch (Exception ex)
                        {
                            _messageService.ShowError(ex.Message);
                        }
                        UndoRedoManager.EndUndoGroup();
                    },
                    files => files != null && files.Any(GlobalConstants.Instance.IsSupportedImageImportFile)));
            }
        }

        public DelegateCommand<string> AddImageObjectFromFileCommand
        {
            get
            {
                return _addImageObjectFromFileCommand ?? (_addImageObjectFromFileCommand = new DelegateCommand<string>(
                    filePath =>
                    {
                        using (FileStream stream = File.OpenRead(filePath))
                        {
                            AddImageObject(stream, Path.GetFileName(filePath));
                        }
                    },
                    filePath => !string.IsNullOrEmpty(filePath) && File.Exists(filePath)));
            }
        }

        public DelegateCommand<System.Drawing.Image> AddImageCommand
        {
            get
            {
                return _addImageCommand ?? (_addImageCommand = new DelegateCommand<System.Drawing.Image>(
                    image =>
                    {
                        using (MemoryStream stream = new MemoryStream())
                        {
                            image.Save(stream, System.Drawing.Imaging.ImageFormat.Png);
                            stream.Position = 0;
                            AddImageObject(stream, "Image.png");
                        }
                    },
                    image => image != null));
            }
        }

        /// <summary>A dropped device-independent bitmap: its BMP file header is put in front of it.</summary>
        public DelegateCommand<Stream> AddDibCommand
        {
            get
            {
                return _addDibCommand ?? (_addDibCommand = new DelegateCommand<Stream>(
                    dibStream =>
                    {
                        byte[] dib = new BinaryReader(dibStream).ReadBytes((int)(dibStream.Length - dibStream.Position));
                        int headerSize = BitConverter.ToInt32(dib, 0);
                        int bitCount = BitConverter.ToInt16(dib, 14);
                        int compression = BitConverter.ToInt32(dib, 16);
                        int colorsUsed = BitConverter.ToInt32(dib, 32);
                        int colors = colorsUsed != 0 ? colorsUsed : (bitCount <= 8 ? 1 << bitCount : 0);
                        int masks = (compression == 3 && headerSize == 40) ? 12 : 0;
                        using (MemoryStream bmp = new MemoryStream())
                        {
                            BinaryWriter writer = new BinaryWriter(bmp);
                            writer.Write((ushort)0x4D42);
                            writer.Write(14 + dib.Length);
                            writer.Write(0);
                            writer.Write(14 + headerSize + colors * 4 + masks);
                            writer.Write(dib);
                            bmp.Position = 0;
                            AddImageObject(bmp, "Image.bmp");
                        }
                    },
                    dibStream => dibStream != null));
            }
        }

        private void AddImageObject(Stream stream, string fileName)
        {
            BitmapImage bitmapImage = new BitmapImage();
            bitmapImage.BeginInit();
            bitmapImage.CacheOption = BitmapCacheOption.OnLoad;
            bitmapImage.StreamSource = stream;
            bitmapImage.EndInit();
            bitmapImage.Freeze();

            double width = bitmapImage.Width;
            double height = bitmapImage.Height;
            Markup.SSFObjects.Add(new Image(bitmapImage, fileName,
                new Rectangle(new Point(0, 0), width, height),
                new Rectangle(new Point(0, 0), width, height),
                new Rectangle(new Point(0, 0), width, height)));
        }

        /// <summary>With true, the markup takes the size of the area its images cover.</summary>
        public DelegateCommand<bool> SizeMarkupToFitImageObjectsCommand
        {
            get
            {
                return _sizeMarkupToFitImageObjectsCommand ?? (_sizeMarkupToFitImageObjectsCommand = new DelegateCommand<bool>(
                    sizeToFit =>
                    {
                        List<Image> images = Markup.SSFObjects.OfType<Image>().ToList();
                        Markup.Size = new Size(images.Max(image => image.BoundingRect.Position.X + image.BoundingRect.Width),
                                               images.Max(image => image.BoundingRect.Position.Y + image.BoundingRect.Height));
                    },
                    sizeToFit => sizeToFit && Markup.SSFObjects.OfType<Image>().Any()));
            }
        }

        #endregion

        #region New annotations

        /// <summary>
        /// A shape being drawn is shown as soon as it starts and follows the pointer; undo records
        /// nothing until it is committed, and then records it as one added annotation.
        /// </summary>
        public DelegateCommand<object> AddNewAnnotationCommand
        {
            get
            {
                return _addNewAnnotationCommand ?? (_addNewAnnotationCommand = new DelegateCommand<object>(
                    positions =>
                    {
                        UndoRedoManager.LockUndoRedo();
                        _newAnnotation = CreateAnnotation(SelectedDrawingMode);
                        if (_newAnnotation != null)
                        {
                            SetGeometry(_newAnnotation, (IList<Point>)positions);
                            Markup.SSFObjects.Add(_newAnnotation);
                        }
                        else
                        {
                            UndoRedoManager.UnLockUndoRedo();
                        }
                    },
                    positions => positions is IList<Point> && ((IList<Point>)positions).Count > 0 && _newAnnotation == null));
            }
        }

        public DelegateCommand<object> UpdateNewAnnotationCommand
        {
            get
            {
                return _updateNewAnnotationCommand ?? (_updateNewAnnotationCommand = new DelegateCommand<object>(
                    positions => SetGeometry(_newAnnotation, (IList<Point>)positions),
                    positions => positions is IList<Point> && ((IList<Point>)positions).Count > 0 && _newAnnotation != null));
            }
        }

        public DelegateCommand<IList<Point>> CommitNewAnnotationCommand
        {
            get
            {
                return _commitNewAnnotationCommand ?? (_commitNewAnnotationCommand = new DelegateCommand<IList<Point>>(
                    positions =>
                    {
                        Annotation annotation = _newAnnotation;
                        _newAnnotation = null;
                        SetGeometry(annotation, positions);
                        Markup.SSFObjects.Remove(annotation);
                        UndoRedoManager.UnLockUndoRedo();
                        Markup.SSFObjects.Add(annotation);
                        NextNumberedCircleIndex++;
                    },
                    positions => positions != null && positions.Count > 0 && _newAnnotation != null));
            }
        }

        private Annotation CreateAnnotation(DrawingMode drawingMode)
        {
            ModificationInfo modificationInfo = new ModificationInfo(Markup.Title, Settings.Default.Author, Status.Created, DateTime.Now, string.Empty);
            LineStyle lineStyle = new LineStyle(SelectedLineWidth, SelectedLinePattern);
            LineStyle borderStyle = new LineStyle(SelectedBorderWidth, SelectedBorderPattern);
            Font font = new Font(SelectedFontFamily.Source, SelectedFontSize, SelectedFontColor.Clone());
            Color fontBackgroundColor = SelectedFontBackgroundColor == null ? null : SelectedFontBackgroundColor.Clone();
            Annotation annotation;
            switch (drawingMode)
            {
                case DrawingMode.Line:
                    annotation = new LineAnnotation(new Line(), SelectedLineEndingAtStart, SelectedLineEndingAtEnd, SelectedLineColor.Clone(), lineStyle, null, modificationInfo);
                    break;
                case DrawingMode.PolyLine:
                    annotation = new PolyLineAnnotation(new PolyLine(), SelectedLineEndingAtStart, SelectedLineEndingAtEnd, SelectedLineColor.Clone(), lineStyle, null, modificationInfo);
                    break;
                case DrawingMode.BlockLine:
                case DrawingMode.BlockPolyLine:
                    annotation = new BlockPolyLineAnnotation(new PolyLine(), SelectedLineEndingAtStart, SelectedLineEndingAtEnd, SelectedLineColor.Clone(), lineStyle, null, SelectedBlockWidth, modificationInfo);
                    break;
                case DrawingMode.Rectangle:
                    annotation = new RectangleAnnotation(new Rectangle(), SelectedLineColor.Clone(), lineStyle, null, modificationInfo);
                    break;
                case DrawingMode.Ellipse:
                    annotation = new EllipseAnnotation(new Rectangle(), SelectedLineColor.Clone(), lineStyle, null, modificationInfo);
                    break;
                case DrawingMode.Cloud:
                    annotation = new CloudAnnotation(SelectedCloudSegmentRadius, new PolyLine(), SelectedLineColor.Clone(), lineStyle, null, modificationInfo);
                    break;
                case DrawingMode.Highlight:
                    annotation = new HighlightAnnotation(new Rectangle(), SelectedHighlightColor.Clone(), modificationInfo);
                    break;
                case DrawingMode.RectangularText:
                    annotation = new RectangularTextAnnotation(string.Empty, font, fontBackgroundColor, borderStyle, SelectedBorderColor.Clone(), new Point(0, 0), modificationInfo);
                    break;
                case DrawingMode.EllepticalText:
                    annotation = new EllepticalTextAnnotation(string.Empty, font, fontBackgroundColor, borderStyle, SelectedBorderColor.Clone(), new Point(0, 0), modificationInfo);
                    break;
                case DrawingMode.RectangularCalloutText:
                    annotation = new RectangularCalloutTextAnnotation(string.Empty, font, fontBackgroundColor, borderStyle, SelectedBorderColor.Clone(), new Point(0, 0), new Point(0, 0), modificationInfo);
                    break;
                default:
                    return null;
            }
            annotation.Label = NextNumberedCircleIndex.ToString();
            return annotation;
        }

        /// <summary>Puts the drawn points into the annotation: line ends, bounding box, point list or anchor.</summary>
        private static void SetGeometry(Annotation annotation, IList<Point> positions)
        {
            Point first = positions[0];
            Point last = positions[positions.Count - 1];
            if (annotation is LineAnnotation)
            {
                ((LineAnnotation)annotation).Line = new Line(new Point(first.X, first.Y), new Point(last.X, last.Y));
            }
            else if (annotation is IrregularShapeAnnotation)
            {
                ((IrregularShapeAnnotation)annotation).PolyLine = new PolyLine(positions.Select(p => new Point(p.X, p.Y)).ToArray());
            }
            else if (annotation is CalloutTextAnnotation)
            {
                ((CalloutTextAnnotation)annotation).Position = new Point(first.X, first.Y);
                ((CalloutTextAnnotation)annotation).CalloutPosition = new Point(last.X, last.Y);
            }
            else if (annotation is AnchoredAnnotation)
            {
                ((AnchoredAnnotation)annotation).Position = new Point(first.X, first.Y);
            }
            else
            {
                Rectangle boundingRect = new Rectangle(new Point(positions.Min(p => p.X), positions.Min(p => p.Y)), positions.Max(p => p.X) - positions.Min(p => p.X), positions.Max(p => p.Y) - positions.Min(p => p.Y));
                if (annotation is HighlightAnnotation)
                {
                    ((HighlightAnnotation)annotation).BoundingRect = boundingRect;
                }
                else
                {
                    ((BoundedShapeAnnotation)annotation).BoundingRect = boundingRect;
                }
            }
        }

        public DelegateCommand<Annotation> AddNewModificationInfoCommand
        {
            get
            {
                return _addNewModificationInfoCommand ?? (_addNewModificationInfoCommand = new DelegateCommand<Annotation>(
                    annotation => annotation.ModificationInfo.Add(new ModificationInfo(Markup.Title, Settings.Default.Author, Status.NoStatus, DateTime.Now, string.Empty)),
                    annotation => annotation != null));
            }
        }

        public DelegateCommand<Annotation> DeleteLastModificationInfoCommand
        {
            get
            {
                return _deleteLastModificationInfoCommand ?? (_deleteLastModificationInfoCommand = new DelegateCommand<Annotation>(
                    annotation => annotation.ModificationInfo.RemoveAt(annotation.ModificationInfo.Count - 1),
                    annotation => annotation != null && annotation.ModificationInfo.Count > 1));
            }
        }

        #endregion

        #region BringSelectedSSFObjectsForward / Front

        /// <summary>
        /// Moves every selected object one step forward as one undo step, the top-most first, so
        /// adjacent selected objects keep their relative order.
        /// </summary>
        private void BringSelectedSSFObjectsForwardCommand_Execute(object parameter)
        {
            UndoRedoManager.BeginUndoGroup();
            try
            {
                var selectedSSFObjects = Markup.SSFObjects.Where(ssfObj => ssfObj.IsSelected).Reverse().ToList();
                foreach (var ssfObj in selectedSSFObjects.Where(obj => BringSSFObjectForwardCommand.CanExecute(obj)))
                {
                    BringSSFObjectForwardCommand.Execute(ssfObj);
                }
            }
            catch (Exception ex)
            {
                _messageService.ShowError(ex.Message);
            }
            UndoRedoManager.EndUndoGroup();
        }

        private bool BringSelectedSSFObjectsForwardCommand_CanExecute(object parameter)
        {
            var selectedSSFObjects = Markup.SSFObjects.Where(ssfObj => ssfObj.IsSelected);
            return Markup.SSFObjects.Count > 1 && !selectedSSFObjects.Contains(Markup.SSFObjects.Last());
        }

        private DelegateCommand<SSFObject> BringSSFObjectForwardCommand
        {
            get
            {
                return _bringSSFObjectForwardCommand ?? (_bringSSFObjectForwardCommand = new DelegateCommand<SSFObject>(
                    obj =>
                    {
                        var objIndex = Markup.SSFObjects.IndexOf(obj);
                        Markup.SSFObjects.RemoveAt(objIndex);
                        Markup.SSFObjects.Insert(objIndex + 1, obj);
                    },
                    obj => Markup.SSFObjects.IndexOf(obj) >= 0 && Markup.SSFObjects.IndexOf(obj) < Markup.SSFObjects.Count - 1));
            }
        }

        public DelegateCommand<object> BringSelectedSSFObjectsFrontCommand
        {
            get
            {
                return _bringSelectedSSFObjectsFrontCommand ?? (_bringSelectedSSFObjectsFrontCommand = new DelegateCommand<object>(
                    parameter =>
                    {
                        UndoRedoManager.BeginUndoGroup();
                        try
                        {
                            foreach (var ssfObj in Markup.SSFObjects.Where(ssfObj => ssfObj.IsSelected).ToList().Where(obj => BringSSFObjectFrontCommand.CanExecute(obj)))
                            {
                                BringSSFObjectFrontCommand.Execute(ssfObj);
                            }
                        }
                        catch (Exception ex)
                        {
                            _messageService.ShowError(ex.Message);
                        }
                        UndoRedoManager.EndUndoGroup();
                    },
                    BringSelectedSSFObjectsForwardCommand_CanExecute));
            }
        }

        private DelegateCommand<SSFObject> BringSSFObjectFrontCommand
        {
            get
            {
                return _bringSSFObjectFrontCommand ?? (_bringSSFObjectFrontCommand = new DelegateCommand<SSFObject>(
                    obj =>
                    {
                        Markup.SSFObjects.Remove(obj);
                        Markup.SSFObjects.Add(obj);
                    },
                    obj => Markup.SSFObjects.IndexOf(obj) >= 0 && Markup.SSFObjects.IndexOf(obj) < Markup.SSFObjects.Count - 1));
            }
        }

        #endregion
    }
}
