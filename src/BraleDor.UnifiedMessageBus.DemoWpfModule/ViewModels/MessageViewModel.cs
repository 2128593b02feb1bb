/*
 * Main view model for the demo, keeping the drafts being composed in NewMessages and the received
 * messages in Messages. Incoming items from DemoMessageService are marshalled to the dispatcher,
 * given this view model as parent and appended. Scope choices come from the distinct scopes of the
 * bus providers. Changing SendScope pushes the new value onto every pending draft.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel.Composition;
using System.Linq;
using System.Reactive.Linq;
using Prism.Commands;
using BraleDor.UnifiedMessageBus.Models;
using System.Windows.Data;
using BraleDor.UnifiedMessageBus.DemoWpfModule.Services;

namespace BraleDor.UnifiedMessageBus.DemoWpfModule.ViewModels
{
    [Export(typeof(MessageViewModel))]
    public class MessageViewModel : BaseViewModel
    {
        private Scope _sendScope;
        private Scope _listenScope;
        private ObservableCollection<DemoViewModel> _newMessages = new ObservableCollection<DemoViewModel>();
        private ObservableCollection<DemoViewModel> _messages = new ObservableCollection<DemoViewModel>();

        [ImportingConstructor]
        public MessageViewModel(Bus bus, DemoMessageService messageService)
        {
            // ObserveOnDispatcher runs the handler on the dispatcher of the thread that built this
            // view model, so the bound collection is changed there.
            messageService.Relay.ObserveOnDispatcher().Subscribe((m) =>
                {
                    m.Parent = this;
                    Messages.Add(m);
                });

            // Distinct collapses several providers with the same scope into one choice; the two
            // lists start equal but are separate instances.
            SendScopes = new ObservableCollection<Scope>(bus.Providers.Select(p => p.Scope).Distinct());
            ListenScopes = new ObservableCollection<Scope>(bus.Providers.Select(p => p.Scope).Distinct());

            NewMessageCommand = new DelegateCommand(() => NewMessages.Add(new DemoViewModel(this) { Scope = SendScope }));

            ClearMessagesCommand = new DelegateCommand(() => Messages.Clear());

            // The default view, which bound controls use, hides drafts already marked as sent.
            CollectionViewSource.GetDefaultView(NewMessages).Filter = item =>
                {
                    var d = item as DemoViewModel;
                    return d != null && !d.IsSent;
                };
        }

        public DelegateCommand NewMessageCommand { get; set; }

        public DelegateCommand ClearMessagesCommand { get; set; }

        public ObservableCollection<Scope> SendScopes { get; set; }

        public Scope SendScope { get { return _sendScope; } set { if (_sendScope != value) { _sendScope = value; RaisePropertyChanged("SendScope"); } } }

        public ObservableCollection<Scope> ListenScopes { get; set; }

        public Scope ListenScope { get { return _listenScope; } set { if (_listenScope != value) { _listenScope = value; RaisePropertyChanged("ListenScope"); } } }

        public ObservableCollection<DemoViewModel> NewMessages { get { return _newMessages; } }

        public ObservableCollection<DemoViewModel> Messages { get { return _messages; } }

        protected override void RaisePropertyChanged(string propertyName)
        {
            base.RaisePropertyChanged(propertyName);

            if (propertyName == "SendScope")
            {
                // ToList takes a snapshot of the drafts before the loop sets each one's scope.
                NewMessages.ToList().ForEach(m => m.Scope = SendScope);
            }
        }
    }
}
