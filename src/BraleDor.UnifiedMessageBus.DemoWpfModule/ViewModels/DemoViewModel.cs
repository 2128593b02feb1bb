/*
 * View model for one demo message, used both for drafts the user composes and for messages
 * received from the bus. A draft has no model, so IsNew is true and Send and Reset can run. A
 * received item wraps its DemoModel, reads Data from it lazily and can't be sent. Sending posts
 * the message on the bus and then drops the draft from its parent's NewMessages.
 */
using System;
using System.Windows;
using BraleDor.UnifiedMessageBus.Models;
using BraleDor.UnifiedMessageBus.DemoModels;
using Prism.Commands;
using Microsoft.Practices.ServiceLocation;
using System.Collections.Generic;
using System.Threading.Tasks;
namespace BraleDor.UnifiedMessageBus.DemoWpfModule.ViewModels
{
    public class DemoViewModel : BaseViewModel<DemoModel>
    {
        private Scope _scope;
        private string _data;
        private bool _isSending;
        private bool _isSent;

        public DemoViewModel(MessageViewModel parent)
            : this(parent, null)
        { }

        public DemoViewModel(MessageViewModel parent, DemoModel model)
            : base(model)
        {
            Parent = parent;

            // Only items built from an existing model get a creation time, so drafts keep a null
            // CreatedDate.
            if (model != null)
            {
                CreatedDate = DateTime.UtcNow;
            }

            // Send needs a scope other than None, non-empty text, a draft and no send already in
            // progress.
            SendCommand = new DelegateCommand(() => Send(Scope), () => (Scope != Scope.None) && !string.IsNullOrEmpty(Data) && IsNew && !IsSending);

            ResetCommand = new DelegateCommand(() => Reset(), () => !string.IsNullOrEmpty(Data) && IsNew && !IsSending);
        }

        public DelegateCommand SendCommand { get; protected set; }

        public DelegateCommand ResetCommand { get; protected set; }

        public MessageViewModel Parent { get; set; }

        public DateTime? CreatedDate { get; protected set; }

        public Scope Scope { get { return _scope; } set { if (_scope != value) { _scope = value; RaisePropertyChanged("Scope"); } } }

        /// <summary>
        /// For received items the text is copied from the model on first read; drafts start with
        /// null text.
        /// </summary>
        public string Data { get { if (_data == null && !IsNew) { _data = Model.Data; } return _data; } set { if (_data != value) { _data = value; RaisePropertyChanged("Data"); } } }

        public bool IsSending { get { return _isSending; } set { if (_isSending != value) { _isSending = value; RaisePropertyChanged("IsSending"); } } }

        public bool IsSent { get { return _isSent; } set { if (_isSent != value) { _isSent = value; RaisePropertyChanged("IsSent"); } } }

        protected override void DerivedReset()
        {
            Data = null;

            RaisePropertyChanged("Data");
        }

        protected override void RaisePropertyChanged(string propertyName)
        {
            base.RaisePropertyChanged(propertyName);

            // These are the properties SendCommand's condition reads; ResetCommand is refreshed on
            // every change, including IsDirty.
            if (propertyName == "Data" || propertyName == "IsSending" || propertyName == "IsNew" || propertyName == "IsSent" || propertyName == "Scope" )
            {
                SendCommand.RaiseCanExecuteChanged();
            }

            ResetCommand.RaiseCanExecuteChanged();
        }

        public void Send(Scope scope)
        {
            IsSending = true;

            var bus = ServiceLocator.Current.GetInstance<Bus>();

            var tasks = bus.Send<DemoMessage>(new DemoMessage { Body = ToModel() }, Scope);

            // Waits for the send tasks off the UI thread, then returns to the dispatcher because
            // IsSent and the bound NewMessages collection must be changed on the UI thread.
            new TaskFactory().StartNew(() =>
                {
                    Task.WaitAll(tasks.ToArray());

                    Application.Current.Dispatcher.Invoke(() =>
                        {
                            IsSent = true;
                            Parent.NewMessages.Remove(this);
                        });
                });
        }

        public override DemoModel ToModel()
        {
            return new DemoModel
            {
                Data = Data
            };
        }
    }
}
