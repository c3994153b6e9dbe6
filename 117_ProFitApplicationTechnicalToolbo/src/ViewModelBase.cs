/*
 * Base class for the toolbox view models. SetProperty stores a value and raises PropertyChanged
 * only when the new value differs by Equals, and it returns whether a change happened. Dispose()
 * forwards to the overridable Dispose(bool) with disposing true.
 */
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace ProFit.Application.TechnicalToolbox
{
    public abstract class ViewModelBase : INotifyPropertyChanged, IDisposable
    {
        protected virtual void Dispose(bool disposing)
        {
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        public event PropertyChangedEventHandler PropertyChanged;

        protected bool SetProperty<T>(ref T storage, T value, [CallerMemberName] string propertyName = null)
        {
            var retValue = false;
            if (!Equals(storage, value))
            {
                storage = value;
                retValue = true;
                OnPropertyChanged(propertyName);
            }

            return retValue;
        }

        protected void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            // A name that is null, empty or only whitespace raises no event at all, so this method
            // never sends an all-properties notice.
            if (string.IsNullOrWhiteSpace(propertyName))
            {
                return;
            }

            var args = new PropertyChangedEventArgs(propertyName);
            PropertyChanged?.Invoke(this, args);
        }
    }
}
