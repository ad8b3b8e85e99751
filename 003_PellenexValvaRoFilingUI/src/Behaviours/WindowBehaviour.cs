using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Pellenex.ValvaRo.FilingUI.Behaviours
{
    /// <summary>
    /// Provides attached window behaviour
    /// </summary>
    public static class WindowBehaviour
    {
        /// <summary>
        /// Setter for attached MouseDoubleClickCommand dependency property
        /// </summary>
        /// <param name="obj">Element to set MouseDoubleClickCommand on</param>
        /// <param name="value">Command to set</param>
        public static void SetMouseDoubleClickCommand(DependencyObject obj, ICommand value)
        {
            // The element must exist, because a null obj throws before any value is set.
            obj.SetValue(MouseDoubleClickCommand, value);
        }

        /// <summary>
        /// Getter for attached MouseDoubleClickCommand dependency property
        /// </summary>
        /// <param name="obj">Element to retrieve MouseDoubleClickCommand from</param>
        /// <returns>Command for obj</returns>
        public static ICommand GetMouseDoubleClickCommand(DependencyObject obj)
        {
            return obj.GetValue(MouseDoubleClickCommand) as ICommand;
        }

        /// <summary>
        /// Attached MouseDoubleClick command dependency property
        /// </summary>
        public static readonly DependencyProperty MouseDoubleClickCommand =
            EventBehaviourFactory.CreateCommandExecutionEventBehaviour(
            Control.PreviewMouseDoubleClickEvent, "MouseDoubleClickCommand", typeof(WindowBehaviour));
    }
}
