/*
 * Shows a modal message window by creating a MessageBoxWindow, setting a new
 * MessageBoxWindowViewModel as its DataContext and blocking in ShowDialog until the window closes.
 * The overloads differ only in what they pass to the view model: plain text, a topmost flag, a
 * button set, or a button set with an apply-to-all option. The last overload reads that option
 * back from the view model once the dialog has closed.
 */
using System.Windows;
using System.Windows.Controls;
using Pellenex.ValvaRo.Collections.Workflow.ViewModel;

namespace Pellenex.ValvaRo.Collections.Workflow
{
    using System.Diagnostics.CodeAnalysis;

    [ExcludeFromCodeCoverage]
    public static class CollectionsMessageBox
    {
        public static void Show(string message, string title = "Collections")
        {
            var messageBoxWindow = new MessageBoxWindow();
            messageBoxWindow.DataContext = new MessageBoxWindowViewModel(messageBoxWindow, message, title);
            messageBoxWindow.ShowDialog();
        }

        public static void Show(string message, bool onTop, string title = "Collections")
        {
            var messageBoxWindow = new MessageBoxWindow();
            messageBoxWindow.DataContext = new MessageBoxWindowViewModel(messageBoxWindow, message, onTop, title);
            messageBoxWindow.ShowDialog();
        }

        public static bool Show(string message, MessageBoxButton buttons, string title = "Collections")
        {
            var messageBoxWindow = new MessageBoxWindow();
            // Passing Collapsed keeps the apply-to-all option hidden for this overload.
            messageBoxWindow.DataContext = new MessageBoxWindowViewModel(messageBoxWindow, message, buttons, title, Visibility.Collapsed);

            // With YesNo buttons the view model calls Exit with true for Yes and false for No or
            // Cancel, and this returns the dialog's result.
            return messageBoxWindow.ShowDialog().Value;
        }

        public static bool Show(string message, MessageBoxButton buttons, out bool applytoAll, string title = "Collections", Visibility applytoAllVisible = Visibility.Collapsed)
        {
            var messageBoxWindow = new MessageBoxWindow();
            var messageBoxWindowmodel = new MessageBoxWindowViewModel(messageBoxWindow, message, buttons, title, applytoAllVisible);    
            messageBoxWindow.DataContext = messageBoxWindowmodel;

            var response = messageBoxWindow.ShowDialog().Value;
            // This is read only after ShowDialog returns, so it holds whatever value the view
            // model has when the window closes.
            applytoAll = messageBoxWindowmodel.ApplytoAll;

            return response;
        }
    }
}
