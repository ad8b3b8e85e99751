using System;
using System.Collections.ObjectModel;
using Microsoft.Practices.Composite.Events;
using Microsoft.Practices.Composite.Presentation.Commands;
using Microsoft.Practices.Composite.Presentation.Events;
using Pellenex.SnapnSend.Infrastructure;
using Pellenex.SnapnSend.Infrastructure.GlobalEvents;
using Pellenex.SnapnSend.Infrastructure.Models;
using Pellenex.SnapnSend.Infrastructure.UndoRedo;
using Pellenex.SnapnSendLib.Services;
using Pellenex.SnapnSendLib.ViewModel;

namespace Pellenex.SnapnSend.Modules.Editor.ViewModels
{
    /// <summary>
    /// The editor's tabs: one MarkupItemEditViewModel per open markup. Markups come in by the open,
    /// edit, new and new-from-image requests; each gets its own undo/redo session.
    /// </summary>
    public class MarkupItemsEditViewModel : ViewModelBase
    {
        private readonly IMessageService _messageService;
        private readonly IFileDialogService _fileDialogService;
        private readonly IEventAggregator _eventAggregator;
        private readonly IMailMessageService _mailMessageService;

        private readonly ObservableCollection<MarkupItemEditViewModel> _items = new ObservableCollection<MarkupItemEditViewModel>();
        private MarkupItemEditViewModel _selectedItem;
        private DelegateCommand<object> _newCommand;
        private DelegateCommand<MarkupItemEditViewModel> _closeCommand;

        public MarkupItemsEditViewModel(IMessageService messageService,
                                        IFileDialogService fileDialogService,
                                        IEventAggregator eventAggregator,
                                        IMailMessageService mailMessageService)
        {
            _messageService = messageService;
            _fileDialogService = fileDialogService;
            _eventAggregator = eventAggregator;
            _mailMessageService = mailMessageService;

            _eventAggregator.GetEvent<RequestFileOpenEvent>().Subscribe(OnRequestFileOpen, ThreadOption.UIThread, true);
            _eventAggregator.GetEvent<RequestEditMarkupEvent>().Subscribe(OnRequestEditMarkup, ThreadOption.UIThread, true);
            _eventAggregator.GetEvent<RequestFileNewEvent>().Subscribe(parameter => NewCommand.Execute(null), ThreadOption.UIThread, true);
            _eventAggregator.GetEvent<RequestFileNewFromImageEvent>().Subscribe(OnRequestFileNewFromImage, ThreadOption.UIThread, true);
            _eventAggregator.GetEvent<RequestFileCloseEvent>().Subscribe(parameter => CloseCommand.Execute(SelectedItem), ThreadOption.UIThread, true);
        }

        public ObservableCollection<MarkupItemEditViewModel> Items
        {
            get { return _items; }
        }

        public MarkupItemEditViewModel SelectedItem
        {
            get { return _selectedItem; }
            set
            {
                if (_selectedItem != value)
                {
                    if (_selectedItem != null)
                    {
                        _selectedItem.IsSelected = false;
                    }
                    _selectedItem = value;
                    if (_selectedItem != null)
                    {
                        _selectedItem.IsSelected = true;
                    }
                    OnPropertyChanged("SelectedItem");
                }
            }
        }

        public DelegateCommand<object> NewCommand
        {
            get { return _newCommand ?? (_newCommand = new DelegateCommand<object>(parameter => Edit(Markup.New()))); }
        }

        public DelegateCommand<MarkupItemEditViewModel> CloseCommand
        {
            get { return _closeCommand ?? (_closeCommand = new DelegateCommand<MarkupItemEditViewModel>(Close, item => item != null)); }
        }

        /// <summary>Opens an editor on the markup, or selects the one already open on it.</summary>
        public MarkupItemEditViewModel Edit(Markup markup)
        {
            foreach (MarkupItemEditViewModel item in _items)
            {
                if (item.Markup == markup)
                {
                    SelectedItem = item;
                    return item;
                }
            }

            UndoRedoManager.InitializeSession(markup);
            MarkupItemEditViewModel editItem = new MarkupItemEditViewModel(markup, _messageService, _fileDialogService, _eventAggregator, _mailMessageService);
            _items.Add(editItem);
            SelectedItem = editItem;
            editItem.OnInitialized();
            return editItem;
        }

        private void Close(MarkupItemEditViewModel item)
        {
            if (item == null || !_items.Contains(item))
            {
                return;
            }

            int index = _items.IndexOf(item);
            _items.Remove(item);
            if (SelectedItem == item)
            {
                SelectedItem = _items.Count > 0 ? _items[Math.Min(index, _items.Count - 1)] : null;
            }
            UndoRedoManager.TerminateSession(item.Markup);
            item.Dispose();
        }

        private void OnRequestFileOpen(string filePath)
        {
            try
            {
                Markup markup = Markup.Open(filePath);
                Edit(markup);
                _eventAggregator.GetEvent<FileOpenedEvent>().Publish(markup);
            }
            catch (Exception ex)
            {
                _messageService.ShowError(ex.Message);
            }
        }

        private void OnRequestEditMarkup(Markup markup)
        {
            Edit(markup);
        }

        /// <summary>A new markup holding the image file, sized to fit it.</summary>
        private void OnRequestFileNewFromImage(string imageFilePath)
        {
            MarkupItemEditViewModel item = Edit(Markup.New());
            item.AddImageObjectFromFileCommand.Execute(imageFilePath);
            item.SizeMarkupToFitImageObjectsCommand.Execute(true);
        }

        protected override void OnDispose()
        {
            foreach (MarkupItemEditViewModel item in _items)
            {
                item.Dispose();
            }
            _items.Clear();
        }
    }
}
