/*
 * Backs the markup list view by mirroring the markup repository's added and removed events into an
 * observable collection of item view models. At construction it seeds the file path repository
 * from the saved search folders. It adds any markup the application opens or saves under a new
 * name. When exit runs, it writes the known folders back to settings. Changes flow from the file
 * path repository to the markup repository and then into this collection.
 */
using System;
using System.Collections.ObjectModel;
using Microsoft.Practices.Composite.Events;
using Microsoft.Practices.Composite.Presentation.Commands;
using Microsoft.Practices.Composite.Presentation.Events;
using Pellenex.SnapnSend.Infrastructure.GlobalEvents;
using Pellenex.SnapnSend.Infrastructure.Models;
using Pellenex.SnapnSend.Modules.MarkupsRepository.DataAccess;
using Pellenex.SnapnSendLib.Services;
using Pellenex.SnapnSendLib.ViewModel;
using GlobalConstants = Pellenex.SnapnSend.Infrastructure.GlobalConstants;

using System.Linq;
using Pellenex.SnapnSend.Infrastructure;
using Pellenex.SnapnSend.Infrastructure.Properties;
using System.Collections;

namespace Pellenex.SnapnSend.Modules.MarkupsRepository.ViewModels
{
    public class MarkupItemsViewModel : ViewModelBase
    {
       private  readonly IEventAggregator _eventAggregator;
       private readonly IMessageService _messageService;
       private readonly GlobalCommandsProxy _commandProxy;

       public MarkupItemsViewModel(IEventAggregator eventAggregator, IMessageService messageService, GlobalCommandsProxy globalCommandProxy)
       {
           _messageService = messageService;
           _eventAggregator = eventAggregator; 
           _commandProxy = globalCommandProxy;

           // Subscribes before seeding so that markups opened by the initial scan reach Items.
           MarkupRepository.Instance.MarkupAdded += OnMarkupAddedToRepository;
           MarkupRepository.Instance.MarkupRemoved += OnMarkupRemovedFromRepository;

           try
           {
               var list = Pellenex.SnapnSend.Infrastructure.Properties.Settings.Default.MarkupRepositoryPathList;

               // A failure in any saved path, or in opening any markup found, stops the remaining
               // paths and shows one message; items added before it stay. A null setting also
               // lands in the catch, because Cast throws on null.
               MarkupFilePathRepository.Instance.AddFromSearchPath(list.Cast<string>().ToList());
           }
           catch (Exception ex)
           {
               _messageService.ShowMessage(Resources.Error_MarkupRepositoryInitializationFailure + Environment.NewLine + ex.Message);
           }


          
           // Handlers run on the UI thread, and the strong reference keeps this view model
           // reachable through the aggregator. Both events go through Add(Markup), which replaces
           // any listed markup with the same path.
           _eventAggregator.GetEvent<FileOpenedEvent>().Subscribe(OnAddMarkupToRepository, ThreadOption.UIThread, true);
           _eventAggregator.GetEvent<FileSavedAsEvent>().Subscribe(OnAddMarkupToRepository, ThreadOption.UIThread, true);

           // Registered with the shared exit composite, so this command runs whenever the
           // application's exit command executes.
           _commandProxy.ExitCommand.RegisterCommand(ExitCommand);

       }

        private ObservableCollection<MarkupItemViewModel> _items;
        public ObservableCollection<MarkupItemViewModel> Items
        {
            get
            {
                if (_items == null)
                {  
                    _items = new ObservableCollection<MarkupItemViewModel>();
                }
                return _items;
            }
        }

       private DelegateCommand<Object> _exitCommand;
       public DelegateCommand<object> ExitCommand
        {
            get
            {
                if (_exitCommand == null)
                {
                    _exitCommand = new DelegateCommand<object>(ExitCommand_Execute);
                }
                return _exitCommand;

            }
        }

        /// <summary>
        /// Saves the directory keys, subfolders included, so the next start rescans them. A nested
        /// folder saved alongside its parent raises no duplicate events, because the parent's
        /// recursive scan already knows its files. Folders that held no markup are not saved.
        /// </summary>
        private void ExitCommand_Execute(object parameter)
        {

            //exiting -- so lets store the markup list off to the settings

            Pellenex.SnapnSend.Infrastructure.Properties.Settings.Default.MarkupRepositoryPathList =
                new ArrayList(MarkupFilePathRepository.Instance.GetMarkupSearchPaths());
        }


       void OnMarkupAddedToRepository(object sender, MarkupAddedEventArgs e)
       {
           // A new item view model is created per event, so Items follows event order.
           Items.Add(new MarkupItemViewModel(e.NewMarkup, _eventAggregator));
       }


       void OnMarkupRemovedFromRepository(object sender, MarkupRemovedEventArgs e)
       {
           // Matches by reference to the removed instance; if nothing matches, Remove(null)
           // returns false and changes nothing.
           Items.Remove(Items.FirstOrDefault(item => item.Markup == e.OldMarkup));
       }

       void OnAddMarkupToRepository(Markup markup)
       {
       try
        {
            {
                // Errors from opening or scanning are shown to the user instead of propagating
                // back to the aggregator.
                MarkupRepository.Instance.Add(markup);
            }
        }
        catch (Exception ex)
        {
                _messageService.ShowError(ex.Message);
        }
    }
   }
}
