using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using ProFit.Framework.Components;

namespace ProFit.Controls.General.WPF
{
    /// <summary>
    /// A left and a right value that a view binds to side by side: a pair (its sides, enumeration
    /// and side queries are the pair's) whose Left and Right announce their changes.
    /// </summary>
    public class PairViewModel<T> : Pair<T>, IPair<T>, INotifyPropertyChanged
    {
        public PairViewModel()
        {
        }

        public PairViewModel(T left, T right) : base(left, right)
        {
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public new T Left
        {
            get => base.Left;
            set
            {
                if (!EqualityComparer<T>.Default.Equals(base.Left, value))
                {
                    base.Left = value;
                    OnPropertyChanged();
                }
            }
        }

        public new T Right
        {
            get => base.Right;
            set
            {
                if (!EqualityComparer<T>.Default.Equals(base.Right, value))
                {
                    base.Right = value;
                    OnPropertyChanged();
                }
            }
        }

        public new void SetValues(T left, T right)
        {
            Left = left;
            Right = right;
        }

        /// <summary>
        /// Takes both sides from a pair (096 AutoFit hands its converted pairs over whole).
        /// </summary>
        public void SetValues(IReadOnlyPair<T> values)
        {
            SetValues(values.Left, values.Right);
        }

        private void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
