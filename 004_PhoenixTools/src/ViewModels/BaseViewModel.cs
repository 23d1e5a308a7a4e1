/*
 * Gives view models a shared change-notification base: SetProperty stores a new value only when it
 * differs from the backing field, runs an optional callback, then raises PropertyChanged, and
 * returns whether anything changed; IsBusy uses it.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace PhoenixTools.ViewModels
{
    internal class BaseViewModel : IDisposable, INotifyPropertyChanged
    {
        private bool _isBusy;

        public event PropertyChangedEventHandler PropertyChanged;

        protected bool SetProperty<T>(ref T backingStore, T value, [CallerMemberName] string propertyName = "", Action onChanged = null)
        {
            if (EqualityComparer<T>.Default.Equals(backingStore, value))
            {
                return false;
            }

            backingStore = value;
            // The callback runs after the field holds the new value but before listeners are
            // notified.
            onChanged?.Invoke();
            NotifyPropertyChanged(propertyName);

            return true;
        }

        public bool IsBusy
        {
            get { return _isBusy; }
            set { SetProperty(ref _isBusy, value); }
        }

        public void Dispose()
        {

        }

        protected void NotifyPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
