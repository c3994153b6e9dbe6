using Zenrovio.Shared.Framework.MVVM;

namespace ProFit.Controls.General.WPF
{
    /// <summary>
    /// A left and a right value that a view binds to side by side; each change is announced.
    /// </summary>
    public class PairViewModel<T> : BaseNotifyPropertyChanged
    {
        private T _left;
        private T _right;

        public PairViewModel()
        {
        }

        public PairViewModel(T left, T right)
        {
            _left = left;
            _right = right;
        }

        public T Left
        {
            get => _left;
            set => SetProperty(ref _left, value);
        }

        public T Right
        {
            get => _right;
            set => SetProperty(ref _right, value);
        }

        public void SetValues(T left, T right)
        {
            Left = left;
            Right = right;
        }
    }
}
