/*
 * Base change-notification view models that track a dirty flag. Any notified property other than
 * IsDirty marks the object dirty, and Reset runs the subclass's reset hook before clearing the
 * flag. The generic form wraps a model and treats a null model as a new item.
 */
using System.ComponentModel;

namespace BraleDor.UnifiedMessageBus.DemoWpfModule.ViewModels
{
    public abstract class BaseViewModel : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        private bool _isDirty;
        public bool IsDirty { get { return _isDirty; } set { if (_isDirty != value) { _isDirty = value; RaisePropertyChanged("IsDirty"); } } }

        protected virtual void RaisePropertyChanged(string propertyName)
        {
            if (propertyName != "IsDirty")
            {
                IsDirty = true;
            }

            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        public void Reset()
        {
            // The hook runs first because its property changes set IsDirty again, and those would
            // otherwise undo the clear.
            DerivedReset();

            IsDirty = false;
        }

        protected virtual void DerivedReset()
        {
        }
    }

    public abstract class BaseViewModel<T> : BaseViewModel
    {
        public BaseViewModel(T model)
        {
            Model = model;
        }

        public T Model { get; set; }

        public bool IsNew { get { return Model == null; } }

        public abstract T ToModel();
    }
}
