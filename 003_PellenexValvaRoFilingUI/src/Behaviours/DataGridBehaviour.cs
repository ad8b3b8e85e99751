/*
 * Attached properties that wire DataGrid events to view-model commands and add two opt-in
 * behaviours. Most of the properties pair a routed event with an ICommand slot through
 * EventBehaviourFactory, and each has a static Set/Get pair for XAML. The two boolean properties
 * instead subscribe or unsubscribe static handlers when their value changes.
 * DataGridRollbackOnUnfocused cancels a pending row edit or new row when keyboard focus leaves the
 * grid or its DataContext changes. AutoScrollIntoView scrolls the selected item into view after
 * each selection change on the grid itself. The rollback relies on VisualTreeFinder to decide
 * whether focus stayed inside the grid.
 */
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;

namespace Pellenex.ValvaRo.FilingUI.Behaviours
{
    public static class DataGridBehaviour
    {
        /// <summary>
        /// Loaded Command
        /// </summary>
        public static readonly DependencyProperty GridLoadedCommand =
            EventBehaviourFactory.CreateCommandExecutionEventBehaviour(
                FrameworkElement.LoadedEvent,
                "GridLoadedCommand",
                typeof(DataGridBehaviour));

        /// <summary>
        /// These accessor pairs let XAML set the commands as attached properties; the getter's
        /// as-cast yields null when nothing, or a value that is not an ICommand, is stored.
        /// </summary>
        public static void SetGridLoadedCommand(DependencyObject obj, ICommand value) => obj.SetValue(GridLoadedCommand, value);

        public static ICommand GetGridLoadedCommand(DependencyObject obj) => obj.GetValue(GridLoadedCommand) as ICommand;

        /// <summary>
        /// Drag Enter Command
        /// </summary>
        public static readonly DependencyProperty DragEnterCommand =
            EventBehaviourFactory.CreateCommandExecutionEventBehaviour(
                UIElement.DragEnterEvent,
                "DragEnterCommand",
                typeof(DataGridBehaviour));
        public static void SetDragEnterCommand(DependencyObject obj, ICommand value) => obj.SetValue(DragEnterCommand, value);
        public static ICommand GetDragEnterCommand(DependencyObject obj) => obj.GetValue(DragEnterCommand) as ICommand;

        /// <summary>
        /// Drag Over Command
        /// </summary>
        public static readonly DependencyProperty DragOverCommand =
            EventBehaviourFactory.CreateCommandExecutionEventBehaviour(
                UIElement.DragOverEvent,
                "DragOverCommand",
                typeof(DataGridBehaviour));
        public static void SetDragOverCommand(DependencyObject obj, ICommand value) => obj.SetValue(DragOverCommand, value);
        public static ICommand GetDragOverCommand(DependencyObject obj) => obj.GetValue(DragOverCommand) as ICommand;

        /// <summary>
        /// Drag Leave Command
        /// </summary>
        public static readonly DependencyProperty DragLeaveCommand =
            EventBehaviourFactory.CreateCommandExecutionEventBehaviour(
                UIElement.DragLeaveEvent,
                "DragLeaveCommand",
                typeof(DataGridBehaviour));
        public static void SetDragLeaveCommand(DependencyObject obj, ICommand value) => obj.SetValue(DragLeaveCommand, value);
        public static ICommand GetDragLeaveCommand(DependencyObject obj) => obj.GetValue(DragLeaveCommand) as ICommand;

        /// <summary>
        /// Drop Command
        /// </summary>
        public static readonly DependencyProperty DropEventCommand =
            EventBehaviourFactory.CreateCommandExecutionEventBehaviour(
                UIElement.DropEvent,
                "DropEventCommand",
                typeof(DataGridBehaviour));
        public static void SetDropEventCommand(DependencyObject obj, ICommand value) => obj.SetValue(DropEventCommand, value);
        public static ICommand GetDropEventCommand(DependencyObject obj) => obj.GetValue(DropEventCommand) as ICommand;

        /// <summary>
        /// Row Mouse Double Click Command
        /// </summary>
        public static readonly DependencyProperty RowMouseDoubleClickCommand =
            EventBehaviourFactory.CreateCommandExecutionEventBehaviour(
                Control.MouseDoubleClickEvent,
                "RowMouseDoubleClickCommand",
                typeof(DataGridBehaviour));
        public static void SetRowMouseDoubleClickCommand(DependencyObject obj, ICommand value) => obj.SetValue(RowMouseDoubleClickCommand, value);
        public static ICommand GetRowMouseDoubleClickCommand(DependencyObject obj) => obj.GetValue(RowMouseDoubleClickCommand) as ICommand;

        /// <summary>
        /// Mouse Preview Mouse Down Command
        /// </summary>
        public static readonly DependencyProperty PreviewMouseDownCommand =
            EventBehaviourFactory.CreateCommandExecutionEventBehaviour(
                UIElement.PreviewMouseDownEvent,
                "PreviewMouseDownCommand",
                typeof(DataGridBehaviour));
        public static void SetPreviewMouseDownCommand(DependencyObject obj, ICommand value) => obj.SetValue(PreviewMouseDownCommand, value);
        public static ICommand GetPreviewMouseDownCommand(DependencyObject obj) => obj.GetValue(PreviewMouseDownCommand) as ICommand;

        /// <summary>
        /// Text Input Command
        /// </summary>
        public static readonly DependencyProperty TextInputCommand =
            EventBehaviourFactory.CreateCommandExecutionEventBehaviour(
                UIElement.TextInputEvent,
                "TextInputCommand",
                typeof(DataGridBehaviour));
        public static void SetTextInputCommand(DependencyObject obj, ICommand value) => obj.SetValue(TextInputCommand, value);
        public static ICommand GetTextInputCommand(DependencyObject obj) => obj.GetValue(TextInputCommand) as ICommand;

        /// <summary>
        /// Defaults to false, so no handlers are attached until XAML sets it to true; the change
        /// callback does the subscribing.
        /// </summary>
        public static readonly DependencyProperty DataGridRollbackOnUnfocusedProperty =
            DependencyProperty.RegisterAttached("DataGridRollbackOnUnfocused", typeof(bool), typeof(DataGridBehaviour),
                                                new UIPropertyMetadata(false, OnDataGridRollbackOnUnfocusedChanged));

        public static bool GetDataGridRollbackOnUnfocused(DependencyObject dataGrid)
            => (bool)dataGrid.GetValue(DataGridRollbackOnUnfocusedProperty);

        public static void SetDataGridRollbackOnUnfocused(DependencyObject dataGrid, bool value)
            => dataGrid.SetValue(DataGridRollbackOnUnfocusedProperty, value);

        /// <summary>
        /// WPF calls this only when the stored value actually changes, so setting true twice never
        /// adds a second subscription, and false removes both handlers that true added. Targets
        /// that are not a DataGrid are ignored.
        /// </summary>
        public static void OnDataGridRollbackOnUnfocusedChanged(DependencyObject obj, DependencyPropertyChangedEventArgs e)
        {
            if (obj is not DataGrid dataGrid)
            {
                return;
            }

            if (e.NewValue is not bool)
            {
                return;
            }

            if ((bool)e.NewValue)
            {
                dataGrid.LostKeyboardFocus += RollbackDataGridOnLostFocus;
                dataGrid.DataContextChanged += RollbackDataGridOnDataContextChanged;
            }
            else
            {
                dataGrid.LostKeyboardFocus -= RollbackDataGridOnLostFocus;
                dataGrid.DataContextChanged -= RollbackDataGridOnDataContextChanged;
            }
        }

        /// <summary>
        /// LostKeyboardFocus also reaches the grid when a cell or editor inside it loses focus, so
        /// the handler checks where focus went and rolls back only if focus left this grid. If
        /// nothing has keyboard focus, nothing is cancelled.
        /// </summary>
        public static void RollbackDataGridOnLostFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            if (sender is not DataGrid dataGrid)
            {
                return;
            }

            if (Keyboard.FocusedElement is not UIElement focusedElement)
            {
                return;
            }

            // The search begins at the focused element's parent, so focus on the grid itself, or
            // on an element inside a nested DataGrid, does not match this grid and leads to a
            // rollback.
            if (VisualTreeFinder.FindParentControl<DataGrid>(focusedElement) == dataGrid)
            {
                return;
            }

            // Items is the grid's ItemCollection viewed as IEditableCollectionView; an item edit
            // is cancelled in preference to a pending new item, and only one of the two is undone
            // per event.
            IEditableCollectionView view = dataGrid.Items;
            if (view.IsEditingItem)
            {
                view.CancelEdit();
            }
            else if (view.IsAddingNew)
            {
                view.CancelNew();
            }
        }

        /// <summary>
        /// Cancels any pending edit or new row when the DataContext changes, so an unfinished row
        /// from the old context is discarded; unlike the focus handler, it does not check where
        /// focus is.
        /// </summary>
        public static void RollbackDataGridOnDataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (sender is not DataGrid dataGrid)
            {
                return;
            }

            IEditableCollectionView view = dataGrid.Items;
            if (view.IsEditingItem)
            {
                view.CancelEdit();
            }
            else if (view.IsAddingNew)
            {
                view.CancelNew();
            }
        }

        /// <summary>
        /// SelectionChanged Command
        /// </summary>
        public static readonly DependencyProperty SelectionChangedCommand =
                EventBehaviourFactory.CreateCommandExecutionEventBehaviour(
                    Selector.SelectionChangedEvent,
                    "SelectionChangedCommand",
                    typeof(DataGridBehaviour));

        public static void SetSelectionChangedCommand(DependencyObject obj, ICommand value) => obj.SetValue(SelectionChangedCommand, value);

        public static ICommand GetSelectionChangedCommand(DependencyObject obj) => obj.GetValue(SelectionChangedCommand) as ICommand;


        /// <summary>
        /// AutoScrollIntoViewProperty
        /// </summary>
        public static readonly DependencyProperty AutoScrollIntoViewProperty =
            DependencyProperty.RegisterAttached("AutoScrollIntoView", typeof(bool), typeof(DataGridBehaviour),
                                                new UIPropertyMetadata(false, OnAutoScrollIntoViewWhenSelectionChanged));

        /// <summary>
        /// Typed to DataGrid, so XAML can attach AutoScrollIntoView only to DataGrid elements.
        /// </summary>
        public static bool GetAutoScrollIntoView(DataGrid dataGrid) => (bool)dataGrid.GetValue(AutoScrollIntoViewProperty);

        public static void SetAutoScrollIntoView(DataGrid dataGrid, bool value) => dataGrid.SetValue(AutoScrollIntoViewProperty, value);

        /// <summary>
        /// Subscribes on a change from false to true and unsubscribes on a change from true to
        /// false; WPF skips this callback when the value is unchanged, so the grid holds at most
        /// one subscription.
        /// </summary>
        private static void OnAutoScrollIntoViewWhenSelectionChanged(DependencyObject depObj, DependencyPropertyChangedEventArgs e)
        {
            if (depObj is not DataGrid dataGrid)
            {
                return;
            }

            if (e.NewValue is not bool)
            {
                return;
            }

            if ((bool)e.NewValue)
            {
                dataGrid.SelectionChanged += OnDataGridSelectionChanged;
            }
            else
            {
                dataGrid.SelectionChanged -= OnDataGridSelectionChanged;
            }
        }

        private static void OnDataGridSelectionChanged(object sender, RoutedEventArgs e)
        {
            // SelectionChanged is a bubbling routed event, so changes raised by a ComboBox or
            // another selector inside a cell also arrive here; only the grid's own selection
            // changes pass this check.
            if (sender != e.OriginalSource)
            {
                return;
            }

            // A cleared selection has nothing to scroll to.
            if ((e.OriginalSource is not DataGrid grid) ||
                (grid.SelectedItem is null))
            {
                return;
            }

            // Scrolling is queued at Loaded priority so it runs after the pending layout pass,
            // when rows for the newly selected item can be realised; the grid is passed as the
            // callback argument.
            grid.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Loaded,
                                        new System.Windows.Threading.DispatcherOperationCallback(ScrollItemIntoView), grid);
        }

        private static object ScrollItemIntoView(object sender)
        {
            // The selection may have changed or been cleared between queuing and running, so it is
            // read again here, and the latest SelectedItem is the one scrolled to.
            if ((sender is DataGrid grid) &&
                (grid.SelectedItem is not null))
            {
                grid.ScrollIntoView(grid.SelectedItem);
            }

            // DispatcherOperationCallback requires a return value; the caller discards the
            // resulting operation.
            return null;
        }
    }
}
