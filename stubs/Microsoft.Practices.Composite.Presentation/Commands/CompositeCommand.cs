// Stands in for Prism v2's CompositeCommand (Microsoft.Practices.Composite.Presentation.Commands): one
// command that runs every command registered with it, and can run only when all of them can.
using System;
using System.Collections.Generic;
using System.Windows.Input;

namespace Microsoft.Practices.Composite.Presentation.Commands
{
    public class CompositeCommand : ICommand
    {
        private readonly List<ICommand> registeredCommands = new List<ICommand>();

        public event EventHandler CanExecuteChanged;

        public IList<ICommand> RegisteredCommands
        {
            get
            {
                lock (registeredCommands)
                {
                    return registeredCommands.AsReadOnly();
                }
            }
        }

        public virtual void RegisterCommand(ICommand command)
        {
            lock (registeredCommands)
            {
                if (registeredCommands.Contains(command))
                {
                    throw new InvalidOperationException("Cannot register the same command twice in the same CompositeCommand.");
                }
                registeredCommands.Add(command);
            }
            command.CanExecuteChanged += OnRegisteredCommandCanExecuteChanged;
            OnCanExecuteChanged();
        }

        public virtual bool CanExecute(object parameter)
        {
            bool any = false;
            foreach (ICommand command in RegisteredCommands)
            {
                if (!command.CanExecute(parameter))
                {
                    return false;
                }
                any = true;
            }
            return any;
        }

        public virtual void Execute(object parameter)
        {
            foreach (ICommand command in new List<ICommand>(RegisteredCommands))
            {
                command.Execute(parameter);
            }
        }

        protected virtual void OnCanExecuteChanged()
        {
            EventHandler handler = CanExecuteChanged;
            if (handler != null)
            {
                handler(this, EventArgs.Empty);
            }
        }

        private void OnRegisteredCommandCanExecuteChanged(object sender, EventArgs e)
        {
            OnCanExecuteChanged();
        }
    }
}
