/*
 * Lets XAML bind an ICommand to an element's PreviewKeyDown event through two attached properties.
 * Setting the command attaches one shared static handler to the element, and clearing it detaches
 * that handler. On each key press the handler reads both properties from the element and runs the
 * command with the parameter when CanExecute allows it.
 */
namespace ValvaRo.SharePointLocationsBrowser.Behaviors
{
    using System.Windows;
    using System.Windows.Input;

    public static class PreviewKeyDownBehaviour
    {
        public static readonly DependencyProperty PreviewKeyDownCommandProperty = 
            DependencyProperty.RegisterAttached("PreviewKeyDownCommand",
                                                typeof(ICommand),
                                                typeof(PreviewKeyDownBehaviour),
                                                new FrameworkPropertyMetadata(null, new PropertyChangedCallback(PreviewKeyDownBehaviour.OnPreviewKeyDownCommandPropertyChanged)));

        /// <summary>
        /// When no parameter is set the default is false, so CanExecute and Execute receive a boxed
        /// false rather than null.
        /// </summary>
        public static readonly DependencyProperty CommandParameterProperty = DependencyProperty.RegisterAttached("CommandParameter",
                                                                                                                 typeof(object),
                                                                                                                 typeof(PreviewKeyDownBehaviour),
                                                                                                                 new PropertyMetadata(false, null));

        public static ICommand GetPreviewKeyDownCommand(DependencyObject d)
        {
            return (ICommand)d.GetValue(PreviewKeyDownCommandProperty);
        }

        public static void SetPreviewKeyDownCommand(DependencyObject d, ICommand value)
        {
            d.SetValue(PreviewKeyDownCommandProperty, value);
        }

        public static object GetCommandParameter(DependencyObject texbox)
        {
            return ((DependencyObject)texbox).GetValue(CommandParameterProperty);
        }

        public static void SetCommandParameter(DependencyObject texbox, object value)
        {
            texbox.SetValue(CommandParameterProperty, value);
        }

        /// <summary>
        /// Subscribes only on a null-to-command change and unsubscribes only on a command-to-null
        /// change. Swapping one command for another keeps the existing subscription, which still
        /// works because the handler reads the current command at each key press. Elements that are
        /// not UIElements are ignored.
        /// </summary>
        private static void OnPreviewKeyDownCommandPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            UIElement uiElement = d as UIElement;
            if (uiElement != null)
            {
                if (e.OldValue == null && e.NewValue != null)
                {
                    uiElement.PreviewKeyDown += OnUIElementPreviewKeyDownEvent;
                }
                else if (e.OldValue != null && e.NewValue == null)
                {
                    uiElement.PreviewKeyDown -= OnUIElementPreviewKeyDownEvent;
                }
            }
        }

        /// <summary>
        /// Runs for every key, with no filtering by key, and leaves e.Handled untouched, so later
        /// handlers and the matching KeyDown still run.
        /// </summary>
        private static void OnUIElementPreviewKeyDownEvent(object sender, KeyEventArgs e)
        {
            FrameworkElement element = sender as FrameworkElement;
            ICommand command = (ICommand)element.GetValue(PreviewKeyDownCommandProperty);
            object commandParam = element.GetValue(CommandParameterProperty);

            if (command.CanExecute(commandParam))
            {
                command.Execute(commandParam);
            }
        }
    }
}
