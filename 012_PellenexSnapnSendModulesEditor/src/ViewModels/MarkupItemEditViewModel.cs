/*
 * Holds the editing state for a single markup: the markup itself, flags such as selection, dirty,
 * emailing and drag-resize, scroll offsets, and the current drawing-tool choices. Every
 * tool-choice property starts from its value in Settings.Default and writes each newly set value
 * back there. That makes Settings.Default the shared store between instances, so a later instance
 * starts with whatever an earlier one last chose. Undo/redo ties in at three points: selecting the
 * markup makes its session current, drag-resizing opens and closes an undo group, and
 * OnInitialized subscribes to undo/redo changes. The remaining fields hold command objects, typed
 * by the annotation class or argument each one takes.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using Cyredor.DmLib.Clr;
using Microsoft.Practices.Composite.Events;
using Microsoft.Practices.Composite.Presentation.Commands;
using Pellenex.SnapnSend.Infrastructure;
using Pellenex.SnapnSend.Infrastructure.GlobalEvents;
using Pellenex.SnapnSend.Infrastructure.GlobalEnums;
using Pellenex.SnapnSend.Infrastructure.Models;
using Pellenex.SnapnSend.Infrastructure.Properties;
using Pellenex.SnapnSend.Infrastructure.UndoRedo;
using Pellenex.SnapnSendLib;
using Pellenex.SnapnSendLib.Services;
using Pellenex.SnapnSendLib.ViewModel;
using Application = System.Windows.Application;
using Color = Pellenex.SnapnSend.Infrastructure.Models.Color;
using FontFamily = System.Windows.Media.FontFamily;
using Image = System.Drawing.Image;
using LinePattern = Pellenex.SnapnSend.Infrastructure.Models.LinePattern;
using Point = Pellenex.SnapnSend.Infrastructure.Models.Point;

namespace Pellenex.SnapnSend.Modules.Editor.ViewModels
{
    public partial class MarkupItemEditViewModel : ViewModelBase, IDisposable
    {
        #region Instance data and constructors

        /// <summary>
        /// Static, so a single counter is shared by every instance; the constructor adds one per
        /// instance created.
        /// </summary>
        private static int _instanceSerialNumberCounter;

        /// <summary>
        /// Services passed in through the constructor and stored unchanged; nothing in these
        /// members checks them for null.
        /// </summary>
        private readonly IMessageService _messageService;
        private readonly IFileDialogService _fileDialogService;
        private readonly IEventAggregator _eventAggregator;
        private readonly IMailMessageService _mailMessageService;

        /// <summary>
        /// Backing field for Markup. IsSelected also passes it to UndoRedoManager.SetCurrent, so it
        /// identifies this instance's undo/redo session.
        /// </summary>
        private Markup _markup;
        private int _lastSavedUndoCount;
        private int _lastAutoRepositorySaveUndoCount;
        /// <summary>
        /// Assigned once in the constructor and replaced by nothing shown here.
        /// </summary>
        private StartupController dmlibStartupController;
        private bool disposed;

        public MarkupItemEditViewModel(Markup markup,
                                       IMessageService messageService,
                                       IFileDialogService fileDialogService,
                                       IEventAggregator eventAggregator,
                                       IMailMessageService mailMessageService)
        {
            // Incremented before any field is assigned, so the count rises even if a later
            // constructor step throws.
            _instanceSerialNumberCounter++;

            _markup = markup;
            _messageService = messageService;
            _fileDialogService = fileDialogService;
            _eventAggregator = eventAggregator;
            _mailMessageService = mailMessageService;

            // Subscribing to its own PropertyChanged event means every notification raised by the
            // setters below also reaches this instance's OnPropertyChanged handler. The
            // subscription is made before any setter can run.
            PropertyChanged += OnPropertyChanged;

            // GetExecutingAssembly returns the assembly that contains this class, not the one that
            // called the constructor.
            var assembly = System.Reflection.Assembly.GetExecutingAssembly();
            // Each instance builds its own StartupController from the executing assembly under the
            // fixed name "ValvaRo", and keeps it in a field for its lifetime.
            dmlibStartupController = new StartupController("ValvaRo", assembly);
        }

        /// <summary>
        /// Undo/redo changes are subscribed here and not in the constructor. OnInitialized must run
        /// once after construction, with this markup's undo/redo session current (selected), or
        /// this instance never hears of undo/redo changes.
        /// </summary>
        public void OnInitialized()
        {
            // Each call adds another subscription, so calling OnInitialized twice would run
            // OnUndoRedoChanged twice per change.
            UndoRedoManager.SubscribeToUndoRedoChanged(OnUndoRedoChanged);
        }

        #endregion

        #region Public properties

        /// <summary>
        /// The setter raises the notification on every assignment, even when the same Markup is
        /// assigned again. It does not touch the undo/redo session; only selecting does.
        /// </summary>
        public Markup Markup
        {
            get { return _markup; }
            set
            {
                _markup = value;
                OnPropertyChanged("Markup");
            }
        }

        private bool _isSelected;
        /// <summary>
        /// The guard means assigning the current value again does nothing. When the value turns
        /// true, SetCurrent runs before the notification, so handlers of IsSelected already see
        /// this markup's session as current. Turning false leaves the current session unchanged.
        /// </summary>
        public bool IsSelected
        {
            get { return _isSelected; }
            set
            {
                if (_isSelected != value)
                {
                    _isSelected = value;
                    if (_isSelected)
                    {
                        UndoRedoManager.SetCurrent(Markup);
                    }
                    OnPropertyChanged("IsSelected");
                }
            }
        }

        private bool _isEmailing;
        /// <summary>
        /// The equality guard keeps repeated assignments of the same value from raising IsEmailing
        /// notifications.
        /// </summary>
        public bool IsEmailing
        {
            get { return _isEmailing; }
            set
            {
                if (_isEmailing != value)
                {
                    _isEmailing = value;
                    OnPropertyChanged("IsEmailing");
                }
            }
        }

        private BitmapSource _markupImageSource;
        /// <summary>
        /// The setter stores the image and raises a notification with no equality check, so
        /// assigning the same image again still notifies.
        /// </summary>
        public BitmapSource MarkupImageSource
        {
            get { return _markupImageSource; }
            set
            {
                _markupImageSource = value;
                OnPropertyChanged("MarkupImageSource");
            }
        }

        private bool _isDirty;
        /// <summary>
        /// The setter notifies on every assignment, including false to false.
        /// </summary>
        public bool IsDirty
        {
            get { return _isDirty; }
            set
            {
                _isDirty = value;
                OnPropertyChanged("IsDirty");
            }
        }

        /// <summary>
        /// The guard keeps BeginUndoGroup and EndUndoGroup in strict pairs. The field starts false,
        /// so the first effective change is to true and opens a group, and the next effective
        /// change closes it; true to true never opens a second group. No PropertyChanged is raised
        /// for this property.
        /// </summary>
        private bool _isAnnotationDragResizing;
        public bool IsAnnotationDragResizing
        {
            get { return _isAnnotationDragResizing; }
            set
            {
                if (_isAnnotationDragResizing != value)
                {
                    _isAnnotationDragResizing = value;
                    OnIsAnnotationDragResizingChanged();
                }
            }
        }

        /// <summary>
        /// Called only on a real change of value. While the flag is true, the edits made are
        /// gathered into one undo group, which is closed when the flag returns to false.
        /// </summary>
        private void OnIsAnnotationDragResizingChanged()
        {
            if (IsAnnotationDragResizing)
            {
                UndoRedoManager.BeginUndoGroup();
            }
            else
            {
                UndoRedoManager.EndUndoGroup();
            }
        }

        /// <summary>
        /// The two scroll offsets are stored and announced without any range check or equality
        /// guard.
        /// </summary>
        private double _scrollViewerHorizontalOffset;
        public double ScrollViewerHorizontalOffset
        {
            get { return _scrollViewerHorizontalOffset; }
            set
            {
                _scrollViewerHorizontalOffset = value;
                OnPropertyChanged("ScrollViewerHorizontalOffset");
            }
        }

        private double _scrollViewerVerticalOffset;
        public double ScrollViewerVerticalOffset
        {
            get { return _scrollViewerVerticalOffset; }
            set
            {
                _scrollViewerVerticalOffset = value;
                OnPropertyChanged("ScrollViewerVerticalOffset");
            }
        }

        /// <summary>
        /// Every new instance starts in Selection mode. Unlike the tool settings below, this choice
        /// is not read from or written to Settings.Default.
        /// </summary>
        private DrawingMode _selectedDrawingMode = DrawingMode.Selection;
        public DrawingMode SelectedDrawingMode
        {
            get { return _selectedDrawingMode; }
            set
            {
                _selectedDrawingMode = value;
                OnPropertyChanged("SelectedDrawingMode");
            }
        }

        /// <summary>
        /// The initializer reads Settings.Default when the instance is constructed. The setter
        /// stores the value, raises the notification, and then writes to Settings.Default, so
        /// handlers run before the shared setting changes.
        /// </summary>
        private LinePattern _selectedBorderPattern = Settings.Default.BorderPattern;
        public LinePattern SelectedBorderPattern
        {
            get { return _selectedBorderPattern; }
            set
            {
                _selectedBorderPattern = value;
                OnPropertyChanged("SelectedBorderPattern");
                Settings.Default.BorderPattern = _selectedBorderPattern;
            }
        }

        /// <summary>
        /// No range check is applied, so any double, including one missing from BorderWidthList, is
        /// stored and written to Settings.Default.
        /// </summary>
        private double _selectedBorderWidth = Settings.Default.BorderWidth;
        public double SelectedBorderWidth
        {
            get { return _selectedBorderWidth; }
            set
            {
                _selectedBorderWidth = value;
                OnPropertyChanged("SelectedBorderWidth");
                Settings.Default.BorderWidth = _selectedBorderWidth;
            }
        }

        /// <summary>
        /// A null assignment is ignored: no field change, no notification and no settings write.
        /// The getter can still return null if Settings.Default held null at construction. Color
        /// here is the Infrastructure.Models.Color type named in the using alias, not the WPF
        /// Color.
        /// </summary>
        private Color _selectedBorderColor = Settings.Default.BorderColor;
        public Color SelectedBorderColor
        {
            get { return _selectedBorderColor; }
            set
            {
                if (value != null)
                {
                    _selectedBorderColor = value;
                    OnPropertyChanged("SelectedBorderColor");
                    Settings.Default.BorderColor = _selectedBorderColor;
                }
            }
        }

        /// <summary>
        /// This follows the same pattern as the border pattern, but it stores the value for lines,
        /// kept separately from the border pattern in Settings.Default.
        /// </summary>
        private LinePattern _selectedLinePattern = Settings.Default.LinePattern;
        public LinePattern SelectedLinePattern
        {
            get { return _selectedLinePattern; }
            set
            {
                _selectedLinePattern = value;
                OnPropertyChanged("SelectedLinePattern");
                Settings.Default.LinePattern = _selectedLinePattern;
            }
        }

        private double _selectedLineWidth = Settings.Default.LineWidth;
        public double SelectedLineWidth
        {
            get { return _selectedLineWidth; }
            set
            {
                _selectedLineWidth = value;
                OnPropertyChanged("SelectedLineWidth");
                Settings.Default.LineWidth = _selectedLineWidth;
            }
        }

        /// <summary>
        /// The value is stored as given. CloudSegmentRadiusList only offers the choices; it does
        /// not limit what can be set.
        /// </summary>
        private double _selectedCloudSegmentRadius = Settings.Default.CloudSegmentRadius;
        public double SelectedCloudSegmentRadius
        {
            get { return _selectedCloudSegmentRadius; }
            set
            {
                _selectedCloudSegmentRadius = value;
                OnPropertyChanged("SelectedCloudSegmentRadius");
                Settings.Default.CloudSegmentRadius = _selectedCloudSegmentRadius;
            }
        }

        /// <summary>
        /// Null is ignored in the same way as in SelectedBorderColor, and this getter likewise has
        /// no fallback.
        /// </summary>
        private Color _selectedLineColor = Settings.Default.LineColor;
        public Color SelectedLineColor
        {
            get { return _selectedLineColor; }
            set
            {
                if (value != null)
                {
                    _selectedLineColor = value;
                    OnPropertyChanged("SelectedLineColor");
                    Settings.Default.LineColor = _selectedLineColor;
                }
            }
        }

        /// <summary>
        /// The block width is stored and written to Settings.Default without any range check.
        /// </summary>
        private double _selectedBlockWidth = Settings.Default.BlockWidth;
        public double SelectedBlockWidth
        {
            get { return _selectedBlockWidth; }
            set
            {
                _selectedBlockWidth = value;
                OnPropertyChanged("SelectedBlockWidth");
                Settings.Default.BlockWidth = _selectedBlockWidth;
            }
        }

        /// <summary>
        /// The start and end line endings are separate settings, so each end of a line keeps its
        /// own last choice.
        /// </summary>
        private LineEnding _selectedLineEndingAtStart = Settings.Default.LineEndingAtStart;
        public LineEnding SelectedLineEndingAtStart
        {
            get { return _selectedLineEndingAtStart; }
            set
            {
                _selectedLineEndingAtStart = value;
                OnPropertyChanged("SelectedLineEndingAtStart");
                Settings.Default.LineEndingAtStart = _selectedLineEndingAtStart;
            }
        }

        private LineEnding _selectedLineEndingAtEnd = Settings.Default.LineEndingAtEnd;
        public LineEnding SelectedLineEndingAtEnd
        {
            get { return _selectedLineEndingAtEnd; }
            set
            {
                _selectedLineEndingAtEnd = value;
                OnPropertyChanged("SelectedLineEndingAtEnd");
                Settings.Default.LineEndingAtEnd = _selectedLineEndingAtEnd;
            }
        }

        /// <summary>
        /// The setter ignores null.
        /// </summary>
        private Color _selectedHighlightColor = Settings.Default.HighlightColor;
        public Color SelectedHighlightColor
        {
            // If the field is null, the getter assigns ColorList[0] to it and returns that. This
            // fallback raises no notification and is not written to Settings.Default, so the
            // setting stays null until the setter is used.
            get { return _selectedHighlightColor ?? (_selectedHighlightColor = ColorList[0]); }
            set
            {
                if (value != null)
                {
                    _selectedHighlightColor = value;
                    OnPropertyChanged("SelectedHighlightColor");
                    Settings.Default.HighlightColor = _selectedHighlightColor;
                }
            }
        }

        /// <summary>
        /// Null fonts are ignored. The value comes from Settings.Default at construction and has no
        /// getter fallback.
        /// </summary>
        private FontFamily _selectedFontFamily = Settings.Default.FontFamily;
        public FontFamily SelectedFontFamily
        {
            get { return _selectedFontFamily; }
            set
            {
                if (value != null)
                {
                    _selectedFontFamily = value;
                    OnPropertyChanged("SelectedFontFamily");
                    Settings.Default.FontFamily = _selectedFontFamily;
                }
            }
        }

        /// <summary>
        /// The font size is not checked against FontSizeList, so any double is stored.
        /// </summary>
        private double _selectedFontSize = Settings.Default.FontSize;
        public double SelectedFontSize
        {
            get { return _selectedFontSize; }
            set
            {
                _selectedFontSize = value;
                OnPropertyChanged("SelectedFontSize");
                Settings.Default.FontSize = _selectedFontSize;
            }
        }

        /// <summary>
        /// This is the same lazy fallback as the highlight color: a null field becomes ColorList[0]
        /// on first read, without a notification or a settings write.
        /// </summary>
        private Color _selectedFontColor = Settings.Default.FontColor;
        public Color SelectedFontColor
        {
            get
            {
                if (_selectedFontColor == null)
                {
                    _selectedFontColor = ColorList[0];
                }
                return _selectedFontColor;
            }
            set
            {
                if (value != null)
                {
                    _selectedFontColor = value;
                    OnPropertyChanged("SelectedFontColor");
                    Settings.Default.FontColor = _selectedFontColor;
                }
            }
        }

        /// <summary>
        /// Unlike the font color, this getter has no fallback. It returns null when
        /// Settings.Default held null at construction and no non-null value has been set since.
        /// </summary>
        private Color _selectedFontBackgroundColor = Settings.Default.FontBackgroundColor;
        public Color SelectedFontBackgroundColor
        {
            get { return _selectedFontBackgroundColor; }
            set
            {
                if (value != null)
                {
                    _selectedFontBackgroundColor = value;
                    OnPropertyChanged("SelectedFontBackgroundColor");
                    Settings.Default.FontBackgroundColor = _selectedFontBackgroundColor;
                }
            }
        }

        /// <summary>
        /// Export and email each keep their own type and image-format settings, so choosing a
        /// format for one does not change the other.
        /// </summary>
        private ExportType _selectedExportType = Settings.Default.ExportType;
        public ExportType SelectedExportType
        {
            get { return _selectedExportType; }
            set
            {
                _selectedExportType = value;
                OnPropertyChanged("SelectedExportType");
                Settings.Default.ExportType = _selectedExportType;
            }
        }

        private EmailType _selectedEmailType = Settings.Default.EmailType;
        public EmailType SelectedEmailType
        {
            get { return _selectedEmailType; }
            set
            {
                _selectedEmailType = value;
                OnPropertyChanged("SelectedEmailType");
                Settings.Default.EmailType = _selectedEmailType;
            }
        }

        /// <summary>
        /// ImageFormat is System.Drawing.Imaging.ImageFormat, per the using directives.
        /// </summary>
        private ImageFormat _selectedEmailImageFormat = Settings.Default.EmailImageFormat;
        public ImageFormat SelectedEmailImageFormat
        {
            get { return _selectedEmailImageFormat; }
            set
            {
                _selectedEmailImageFormat = value;
                OnPropertyChanged("SelectedEmailImageFormat");
                Settings.Default.EmailImageFormat = _selectedEmailImageFormat;
            }
        }

        private ImageFormat _selectedExportImageFormat = Settings.Default.ExportImageFormat;
        public ImageFormat SelectedExportImageFormat
        {
            get { return _selectedExportImageFormat; }
            set
            {
                _selectedExportImageFormat = value;
                OnPropertyChanged("SelectedExportImageFormat");
                Settings.Default.ExportImageFormat = _selectedExportImageFormat;
            }
        }

        /// <summary>
        /// A null background color falls back to ColorList[0] on first read, without a notification
        /// or a settings write.
        /// </summary>
        private Color _selectedMarkupBackgroundColor = Settings.Default.MarkupBackgroundColor;
        public Color SelectedMarkupBackgroundColor
        {
            get
            {
                if (_selectedMarkupBackgroundColor == null)
                {
                    _selectedMarkupBackgroundColor = ColorList[0];
                }
                return _selectedMarkupBackgroundColor;
            }
            set
            {
                if (value != null)
                {
                    _selectedMarkupBackgroundColor = value;
                    OnPropertyChanged("SelectedMarkupBackgroundColor");
                    Settings.Default.MarkupBackgroundColor = _selectedMarkupBackgroundColor;
                }
            }
        }

        /// <summary>
        /// Each get reads the list from GlobalConstants.Instance; this class keeps no copy of its
        /// own.
        /// </summary>
        public List<double> FontSizeList
        {
            get { return GlobalConstants.Instance.SupportedFontSizes; }
        }

        /// <summary>
        /// Each option list is built on first access and kept for the instance's lifetime, so later
        /// gets return the same List object. Changes a caller makes to that list therefore persist
        /// and are seen by every later reader.
        /// </summary>
        private List<DrawingMode> _drawingModeList;
        public List<DrawingMode> DrawingModeList
        {
            get
            {
                return _drawingModeList ?? (_drawingModeList =
                   new List<DrawingMode>
                   {
                        DrawingMode.Selection,
                        DrawingMode.Line,
                        DrawingMode.Rectangle,
                        DrawingMode.Ellipse,
                        DrawingMode.RectangularText,
                        DrawingMode.Image
                    });
            }
        }

        /// <summary>
        /// Three patterns are offered, in this order: solid, dotted, dashed.
        /// </summary>
        private List<LinePattern> _linePatternList;
        public List<LinePattern> LinePatternList
        {
            get
            {
                return _linePatternList ?? (_linePatternList =
                    new List<LinePattern>
                    {
                        LinePattern.LINE_PATTERN_SOLID,
                        LinePattern.LINE_PATTERN_DOTTED,
                        LinePattern.LINE_PATTERN_DASHED
                    });
            }
        }

        /// <summary>
        /// Seven odd widths from 1 to 13 in steps of 2. Zero is not offered for lines.
        /// </summary>
        private List<double> _lineWidthList;
        public List<double> LineWidthList
        {
            get
            {
                return _lineWidthList ?? (_lineWidthList =
                    new List<double>
                    {
                        1.0,
                        3.0,
                        5.0,
                        7.0,
                        9.0,
                        11.0,
                        13.0
                    });
            }
        }

        /// <summary>
        /// Nine radii from 10 to 50 in steps of 5.
        /// </summary>
        private List<double> _cloudSegmentRadiusList;
        public List<double> CloudSegmentRadiusList
        {
            get
            {
                return _cloudSegmentRadiusList ?? (_cloudSegmentRadiusList =
                    new List<double>
                    {
                        10.0,
                        15.0,
                        20.0,
                        25.0,
                        30.0,
                        35.0,
                        40.0,
                        45.0,
                        50.0
                    });
            }
        }

        /// <summary>
        /// Unlike LineWidthList, this list starts at 0.0, so a border width of zero can be chosen;
        /// the other values match the line widths, 1 to 13.
        /// </summary>
        private List<double> _borderWidthList;
        public List<double> BorderWidthList
        {
            get
            {
                return _borderWidthList ?? (_borderWidthList =
                    new List<double>
                    {
                        0.0,
                        1.0,
                        3.0,
                        5.0,
                        7.0,
                        9.0,
                        11.0,
                        13.0
                    });
            }
        }

        private List<Color> _colorList;
        /// <summary>
        /// ColorList[0] is also the fallback for the highlight, font and markup background colors,
        /// so the first entry here decides their default when the setting is null.
        /// </summary>
        public List<Color> ColorList
        {
            get
            {
                if (_colorList == null)
                {
                    _colorList = new List<Color>();
                    // Reflection finds the public static properties of
                    // System.Windows.Media.Colors. Each is read with GetValue(null, null) because
                    // it is static and has no index, then cast to the WPF Color. The list follows
                    // the order in which reflection returns the properties.
                    foreach (var mediaColor in typeof(System.Windows.Media.Colors).GetProperties().Select(propertyInfo => (System.Windows.Media.Color)propertyInfo.GetValue(null, null)))
                    {
                        // The channels are passed in A, R, G, B order. For example, a WPF color
                        // with A=255, R=255, G=0, B=0 becomes a model Color built as (255, 255, 0,
                        // 0).
                        _colorList.Add(new Color(mediaColor.A, mediaColor.R, mediaColor.G, mediaColor.B));
                    }
                }

                // The list is built on the first get and kept for this instance; each instance
                // builds its own.
                return _colorList;
            }
        }

        /// <summary>
        /// System.Timers.Timer raises Elapsed on a thread-pool thread, not on the WPF dispatcher
        /// thread.
        /// </summary>
        private System.Timers.Timer delayTimer;
        /// <summary>
        /// Most of these command fields come in pairs. One takes an object parameter, and the other
        /// is typed to a particular annotation class (TextAnnotation, ShapeAnnotation,
        /// HighlightAnnotation, CloudAnnotation or PolyLineAnnotation) or to SSFObject.
        /// </summary>
        private DelegateCommand<object> _setDefaultFontStyleCommand;
        private DelegateCommand<object> _changeSelectedAnnotationsBorderPatternCommand;
        private DelegateCommand<TextAnnotation> _changeAnnotationBorderPatternCommand;
        private DelegateCommand<object> _changeSelectedAnnotationsBorderWidthCommand;
        private DelegateCommand<TextAnnotation> _changeAnnotationBorderWidthCommand;
        private DelegateCommand<object> _changeSelectedAnnotationsBorderColorCommand;
        private DelegateCommand<TextAnnotation> _changeAnnotationBorderColorCommand;
        private DelegateCommand<object> _changeSelectedAnnotationsLineColorCommand;
        private DelegateCommand<ShapeAnnotation> _changeAnnotationLineColorCommand;
        private DelegateCommand<object> _changeSelectedAnnotationsHighlightColorCommand;
        private DelegateCommand<HighlightAnnotation> _changeAnnotationFillColorCommand;
        private DelegateCommand<object> _changeSelectedAnnotationsLinePatternCommand;
        private DelegateCommand<ShapeAnnotation> _changeAnnotationLinePatternCommand;
        private DelegateCommand<object> _changeSelectedAnnotationsLineWidthCommand;
        private DelegateCommand<ShapeAnnotation> _changeAnnotationLineWidthCommand;
        private DelegateCommand<object> _changeSelectedAnnotationsCloudSegmentRadiusCommand;
        private DelegateCommand<CloudAnnotation> _changeAnnotationCloudSegmentRadiusCommand;
        private DelegateCommand<object> _changeSelectedAnnotationsLineEndingAtStartCommand;
        private DelegateCommand<PolyLineAnnotation> _changeAnnotationLineEndingAtStartCommand;
        private DelegateCommand<object> _changeSelectedAnnotationsLineEndingAtEndCommand;
        private DelegateCommand<PolyLineAnnotation> _changeAnnotationLineEndingAtEndCommand;
        private DelegateCommand<object> _changeSelectedAnnotationsFontFamilyCommand;
        private DelegateCommand<TextAnnotation> _changeAnnotationFontFamilyCommand;
        private DelegateCommand<object> _changeSelectedAnnotationsFontSizeCommand;
        private DelegateCommand<TextAnnotation> _changeAnnotationFontSizeCommand;
        private DelegateCommand<object> _changeSelectedAnnotationsFontColorCommand;
        private DelegateCommand<TextAnnotation> _changeAnnotationFontColorCommand;
        private DelegateCommand<object> _changeSelectedAnnotationsFontBackgroundColorCommand;
        private DelegateCommand<TextAnnotation> _changeAnnotationFontBackgroundColorCommand;
        private DelegateCommand<object> _sendSelectedSSFObjectsBackCommand;
        private DelegateCommand<SSFObject> _sendSSFObjectBackCommand;
        private DelegateCommand<object> _sendSelectedSSFObjectsBackwardCommand;
        private DelegateCommand<SSFObject> _sendSSFObjectBackwardCommand;
        private DelegateCommand<object> _bringSelectedSSFObjectsForwardCommand;
        private DelegateCommand<SSFObject> _bringSSFObjectForwardCommand;
        private DelegateCommand<object> _bringSelectedSSFObjectsFrontCommand;
        private DelegateCommand<SSFObject> _bringSSFObjectFrontCommand;
        private DelegateCommand<object> _undoCommand;
        private DelegateCommand<object> _redoCommand;
        private DelegateCommand<IList<String>> _addObjectsFromFileCommand;
        /// <summary>
        /// Image here is System.Drawing.Image through the using alias, not a WPF image type.
        /// </summary>
        private DelegateCommand<Image> _addImageCommand;
        /// <summary>
        /// The parameter is a Stream rather than an Image object.
        /// </summary>
        private DelegateCommand<Stream> _addDibCommand;
        private DelegateCommand<String> _addImageObjectFromFileCommand;
        /// <summary>
        /// This is the only field in this block that does not hold a command. It is an Annotation
        /// instance, kept next to the add, update and commit commands.
        /// </summary>
        private Annotation _newAnnotation;
        private DelegateCommand<object> _addNewAnnotationCommand;
        private DelegateCommand<object> _updateNewAnnotationCommand;

        /// <summary>
        /// The Point in this parameter type is Infrastructure.Models.Point through the using alias,
        /// not System.Windows.Point or System.Drawing.Point.
        /// </summary>
        private DelegateCommand<IList<Point>> _commitNewAnnotationCommand;

        /// <summary>
        /// Both this command and the next take an Annotation argument, not an object.
        /// </summary>
        private DelegateCommand<Annotation> _addNewModificationInfoCommand;

        private DelegateCommand<Annotation> _deleteLastModificationInfoCommand;

        /// <summary>
        /// The only command here that takes a bool argument.
        /// </summary>
        private DelegateCommand<bool> _sizeMarkupToFitImageObjectsCommand;

        private DelegateCommand<object> _resetWindowHanldeListCommand;

        private DelegateCommand<object> _changeMarkupBackgroundColorCommand;

        private DelegateCommand<object> _helpCommand;
        private DelegateCommand<Object> _settingsCommand;

        #endregion

        #region File type

        /// <summary>
        /// Holds FileType entries.
        /// </summary>
        private List<FileType> _supportedExportImageFileTypes;

        #endregion
    }
}
