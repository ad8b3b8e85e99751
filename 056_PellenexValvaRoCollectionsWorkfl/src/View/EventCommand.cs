using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Controls.Ribbon;
using System.Windows.Input;

namespace Pellenex.ValvaRo.Collections.Workflow.View
{
    /// <summary>
    /// Runs a view model's command when an element raises an event, with the event's data as the
    /// command parameter: the windows' way to hand grids, clicks and drops to their view models.
    /// </summary>
    public static class EventCommand
    {
        public static readonly DependencyProperty LoadedProperty = Register("Loaded", FrameworkElement.LoadedEvent);
        public static readonly DependencyProperty ClickProperty = Register("Click", UIElement.PreviewMouseLeftButtonUpEvent);
        public static readonly DependencyProperty DoubleClickProperty = Register("DoubleClick", Control.MouseDoubleClickEvent);
        public static readonly DependencyProperty DropProperty = Register("Drop", UIElement.DropEvent);
        public static readonly DependencyProperty DragProperty = Register("Drag", UIElement.DragOverEvent);
        public static readonly DependencyProperty SelectionChangedProperty = Register("SelectionChanged", Selector.SelectionChangedEvent, true);
        public static readonly DependencyProperty GallerySelectionChangedProperty = Register("GallerySelectionChanged", RibbonGallery.SelectionChangedEvent);
        public static readonly DependencyProperty ExpandedProperty = Register("Expanded", TreeViewItem.ExpandedEvent);
        public static readonly DependencyProperty CellEditEndingProperty = DependencyProperty.RegisterAttached("CellEditEnding", typeof(ICommand), typeof(EventCommand), new PropertyMetadata(null, (d, e) =>
        {
            if (e.OldValue == null)
            {
                ((DataGrid)d).CellEditEnding += (s, a) => Execute(GetCellEditEnding(d), a);
            }
        }));
        public static readonly DependencyProperty CurrentCellChangedProperty = DependencyProperty.RegisterAttached("CurrentCellChanged", typeof(ICommand), typeof(EventCommand), new PropertyMetadata(null, (d, e) =>
        {
            if (e.OldValue == null)
            {
                ((DataGrid)d).CurrentCellChanged += (s, a) => Execute(GetCurrentCellChanged(d), a);
            }
        }));

        public static ICommand GetLoaded(DependencyObject d) => (ICommand)d.GetValue(LoadedProperty);
        public static void SetLoaded(DependencyObject d, ICommand value) => d.SetValue(LoadedProperty, value);
        public static ICommand GetClick(DependencyObject d) => (ICommand)d.GetValue(ClickProperty);
        public static void SetClick(DependencyObject d, ICommand value) => d.SetValue(ClickProperty, value);
        public static ICommand GetDoubleClick(DependencyObject d) => (ICommand)d.GetValue(DoubleClickProperty);
        public static void SetDoubleClick(DependencyObject d, ICommand value) => d.SetValue(DoubleClickProperty, value);
        public static ICommand GetDrop(DependencyObject d) => (ICommand)d.GetValue(DropProperty);
        public static void SetDrop(DependencyObject d, ICommand value) => d.SetValue(DropProperty, value);
        public static ICommand GetDrag(DependencyObject d) => (ICommand)d.GetValue(DragProperty);
        public static void SetDrag(DependencyObject d, ICommand value) => d.SetValue(DragProperty, value);
        public static ICommand GetSelectionChanged(DependencyObject d) => (ICommand)d.GetValue(SelectionChangedProperty);
        public static void SetSelectionChanged(DependencyObject d, ICommand value) => d.SetValue(SelectionChangedProperty, value);
        public static ICommand GetGallerySelectionChanged(DependencyObject d) => (ICommand)d.GetValue(GallerySelectionChangedProperty);
        public static void SetGallerySelectionChanged(DependencyObject d, ICommand value) => d.SetValue(GallerySelectionChangedProperty, value);
        public static ICommand GetExpanded(DependencyObject d) => (ICommand)d.GetValue(ExpandedProperty);
        public static void SetExpanded(DependencyObject d, ICommand value) => d.SetValue(ExpandedProperty, value);
        public static ICommand GetCellEditEnding(DependencyObject d) => (ICommand)d.GetValue(CellEditEndingProperty);
        public static void SetCellEditEnding(DependencyObject d, ICommand value) => d.SetValue(CellEditEndingProperty, value);
        public static ICommand GetCurrentCellChanged(DependencyObject d) => (ICommand)d.GetValue(CurrentCellChangedProperty);
        public static void SetCurrentCellChanged(DependencyObject d, ICommand value) => d.SetValue(CurrentCellChangedProperty, value);

        /// <summary>
        /// The handler is added once, when the element first gets a command; it runs whichever
        /// command the property holds when the event comes. With ownOnly, events that bubble up
        /// from elements inside (e.g. a list in a tab) are left alone.
        /// </summary>
        private static DependencyProperty Register(string name, RoutedEvent routedEvent, bool ownOnly = false)
        {
            DependencyProperty property = null;
            property = DependencyProperty.RegisterAttached(name, typeof(ICommand), typeof(EventCommand), new PropertyMetadata(null, (d, e) =>
            {
                if (e.OldValue == null)
                {
                    ((UIElement)d).AddHandler(routedEvent, new RoutedEventHandler((sender, args) =>
                    {
                        if (!ownOnly || args.OriginalSource == d)
                        {
                            Execute((ICommand)d.GetValue(property), args);
                        }
                    }));
                }
            }));
            return property;
        }

        private static void Execute(ICommand command, EventArgs args)
        {
            if (command != null && command.CanExecute(args))
            {
                command.Execute(args);
            }
        }
    }
}
