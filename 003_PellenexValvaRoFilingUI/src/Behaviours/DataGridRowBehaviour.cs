/*
 * Attached properties for DataGrid rows and row editing: one routes RequestBringIntoView to a
 * command through EventBehaviourFactory, and the other runs a command with the
 * DataGridRowEditEndingEventArgs each time a row edit is ending.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Pellenex.ValvaRo.FilingUI.Behaviours
{
    public static class DataGridRowBehaviour
    {
        ///<summary>
        /// Request Bring Into View Command
        /// </summary>
        public static readonly DependencyProperty RequestBringIntoViewCommand =
            EventBehaviourFactory.CreateCommandExecutionEventBehaviour(
                FrameworkElement.RequestBringIntoViewEvent,
                "RequestBringIntoViewCommand",
                typeof(DataGridRowBehaviour));
        public static void SetRequestBringIntoViewCommand(DependencyObject obj, ICommand value) => obj.SetValue(RequestBringIntoViewCommand, value);
        public static ICommand GetRequestBringIntoViewCommand(DependencyObject obj) => obj.GetValue(RequestBringIntoViewCommand) as ICommand;

        public static readonly DependencyProperty GridRowEditEndingCommandProperty =
            DependencyProperty.RegisterAttached("GridRowEditEnding", typeof(ICommand), typeof(DataGridRowBehaviour),
            new FrameworkPropertyMetadata(null, OnRowEditEnding));

        public static void SetGridRowEditEnding(DependencyObject target, ICommand value) => target.SetValue(GridRowEditEndingCommandProperty, value);

        public static ICommand GetGridRowEditEnding(DependencyObject target) => (ICommand)target.GetValue(GridRowEditEndingCommandProperty);

        /// <summary>
        /// Subscribes only when a command first appears and unsubscribes only when it is cleared.
        /// Swapping one command for another keeps the single handler, which reads the current
        /// command when the event fires. Targets that are not a DataGrid are ignored.
        /// </summary>
        private static void OnRowEditEnding(DependencyObject target, DependencyPropertyChangedEventArgs e)
        {
            if (target is DataGrid dataGrid)
            {
                if (e.NewValue is not null && e.OldValue is null)
                {
                    dataGrid.RowEditEnding += DataGrid_RowEditEnding;
                }
                else if (e.NewValue is null && e.OldValue is not null)
                {
                    dataGrid.RowEditEnding -= DataGrid_RowEditEnding;
                }
            }
        }

        private static void DataGrid_RowEditEnding(object sender, DataGridRowEditEndingEventArgs e)
        {
            // The command is read from the grid at event time. CanExecute is not consulted, and
            // the event args are passed as the parameter, so the command can inspect the row or
            // set Cancel.
            var command = (ICommand)((DataGrid)sender).GetValue(GridRowEditEndingCommandProperty);
            command.Execute(e);
        }
    }
}
