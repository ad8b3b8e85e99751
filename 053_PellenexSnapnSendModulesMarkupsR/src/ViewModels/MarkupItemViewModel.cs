/*
 * Wraps one markup for display in the list. Its edit command publishes a markup through the event
 * aggregator as an edit request, leaving the editing itself to whatever subscribes.
 */
using System.Windows.Input;
using Microsoft.Practices.Composite.Events;
using Microsoft.Practices.Composite.Presentation.Commands;
using Pellenex.SnapnSend.Infrastructure.GlobalEvents;
using Pellenex.SnapnSend.Infrastructure.Models;

namespace Pellenex.SnapnSend.Modules.MarkupsRepository.ViewModels
{
    public class MarkupItemViewModel : MarkupItemViewModelBase
    {
        private readonly IEventAggregator _eventAggregator;

        public MarkupItemViewModel(Markup markup, IEventAggregator eventAggregator) : base(markup)
        {
            _markup = markup;
            _eventAggregator = eventAggregator;
        }

        public Markup Markup
        {
            get
            {
                return _markup;
            }
        }

        private DelegateCommand<Markup> _editCommand;

        public ICommand EditCommand
        {
            get
            {
                // Created once on first access and reused for every binding after that.
                if (_editCommand == null)
                {
                    _editCommand = new DelegateCommand<Markup>(Edit_Execute);
                }
                return _editCommand;
            }
        }
       			
        /// <summary>
        /// Publishes the command parameter, not the wrapped markup, so the binding must pass the
        /// markup; a missing parameter is published as null.
        /// </summary>
        private void Edit_Execute(Markup markup)
        {
           _eventAggregator.GetEvent<RequestEditMarkupEvent>().Publish(markup);
        }

    }
}
