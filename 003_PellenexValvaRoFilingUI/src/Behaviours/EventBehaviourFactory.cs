namespace Pellenex.ValvaRo.FilingUI.Behaviours
{
    using System;
    using System.Windows;
    using System.Windows.Input;

    /// <summary>
    /// Makes attached properties that run a command when a routed event is raised on the element
    /// they are set on; the command gets the event's arguments.
    /// </summary>
    public static class EventBehaviourFactory
    {
        public static DependencyProperty CreateCommandExecutionEventBehaviour(RoutedEvent routedEvent, string propertyName, Type ownerType)
        {
            DependencyProperty property = null;
            property = DependencyProperty.RegisterAttached(propertyName, typeof(ICommand), ownerType,
                new PropertyMetadata(null, (sender, e) => OnCommandChanged(sender as UIElement, routedEvent, property, e)));
            return property;
        }

        private static void OnCommandChanged(UIElement element, RoutedEvent routedEvent, DependencyProperty property, DependencyPropertyChangedEventArgs e)
        {
            if (element == null)
            {
                return;
            }

            RoutedEventHandler handler = (sender, args) =>
            {
                var command = element.GetValue(property) as ICommand;
                if (command != null && command.CanExecute(args))
                {
                    command.Execute(args);
                }
            };

            // One handler per element and event: it is added with the first command and removed with the last.
            if (e.OldValue == null && e.NewValue != null)
            {
                element.SetValue(HandlerKey(property), handler);
                element.AddHandler(routedEvent, handler);
            }
            else if (e.OldValue != null && e.NewValue == null)
            {
                element.RemoveHandler(routedEvent, (RoutedEventHandler)element.GetValue(HandlerKey(property)));
            }
        }

        private static DependencyProperty HandlerKey(DependencyProperty property)
        {
            lock (Handlers)
            {
                DependencyProperty key;
                if (!Handlers.TryGetValue(property, out key))
                {
                    key = DependencyProperty.RegisterAttached(property.Name + "Handler", typeof(RoutedEventHandler), property.OwnerType);
                    Handlers.Add(property, key);
                }
                return key;
            }
        }

        private static readonly System.Collections.Generic.Dictionary<DependencyProperty, DependencyProperty> Handlers = new System.Collections.Generic.Dictionary<DependencyProperty, DependencyProperty>();
    }
}
