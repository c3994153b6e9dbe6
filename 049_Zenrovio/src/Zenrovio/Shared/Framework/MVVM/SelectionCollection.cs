using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;

namespace Zenrovio.Shared.Framework.MVVM
{
    /// <summary>
    /// An observable collection that also holds the selected one of its items, for a list and its selection bound
    /// together (the simulated products' matrices and firmware configurations). Setting a different item raises
    /// SelectedItemChanged, then PropertyChanged for SelectedItem.
    /// </summary>
    public class SelectionCollection<T> : ObservableCollection<T>
    {
        private T _selectedItem;

        public event EventHandler<SelectionChangeEventArgs<T>> SelectedItemChanged;

        public T SelectedItem
        {
            get => _selectedItem;
            set
            {
                if (EqualityComparer<T>.Default.Equals(_selectedItem, value))
                {
                    return;
                }

                _selectedItem = value;
                SelectedItemChanged?.Invoke(this, new SelectionChangeEventArgs<T>(value));
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(SelectedItem)));
            }
        }
    }

    /// <summary>
    /// The item newly selected in a <see cref="SelectionCollection{T}"/>.
    /// </summary>
    public class SelectionChangeEventArgs<T> : EventArgs
    {
        public SelectionChangeEventArgs(T selection)
        {
            Selection = selection;
        }

        public T Selection { get; }
    }
}
