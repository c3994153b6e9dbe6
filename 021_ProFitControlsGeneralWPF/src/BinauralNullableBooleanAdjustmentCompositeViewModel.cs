/*
 * Pairs a left and a right nullable boolean adjustment and derives IsEnabled from the single sides
 * that CurrentSide covers. Swapping an adjustment moves this object's PropertyChanged subscription
 * from the old one to the new one, and an IsEnabled change on either side is re-raised as this
 * object's own IsEnabled change. It implements change notification itself through SetProperty,
 * which raises PropertyChanged only when a value differs.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;
using ProFit.Framework.Components;
using Zenrovio.Shared.Framework.MVVM;

using ComponentFrameworkData = PRINOZO.Common.ComponentFramework.Data;

namespace ProFit.Controls.General.WPF
{
    /// <summary>
    /// Represents complete binaural nullable boolean adjustment - a separate boolean adjustment
    /// for the left and the right side.
    /// </summary>
    public class BinauralNullableBooleanAdjustmentCompositeViewModel : INotifyPropertyChanged
    {
        private FittingSide _currentSide;
        private INullableBooleanAdjustmentViewModel _leftAdjustment;
        private INullableBooleanAdjustmentViewModel _rightAdjustment;
        private INullableBooleanAdjustmentViewModel _activeAdjustment;
        private bool _isPreviewed;

        /// <summary>
        /// Gets or sets the currently active fitting side.
        /// </summary>
        public virtual FittingSide CurrentSide
        {
            get => _currentSide;
            set
            {
                // SetProperty returns true only on a real change, so IsEnabled is re-announced
                // only then; its caller-name argument resolves to CurrentSide here.
                if (SetProperty(ref _currentSide, value))
                {
                    OnPropertyChanged(nameof(IsEnabled));
                }
            }
        }

        /// <summary>
        /// Gets a flag indicating if this adjustment is enabled. 
        /// </summary>
        public virtual bool IsEnabled
        {
            get
            {
                // SideHelper supplies the single sides covered by CurrentSide. The result is true
                // as soon as one of them has an adjustment that exists and is enabled, and false
                // when none does, including when both adjustments are null.
                foreach (var side in new SideHelper(CurrentSide).SingleSideIterator)
                {
                    var adjustment = GetAdjustment(side);
                    if (adjustment != null && adjustment.IsEnabled)
                    {
                        return true;
                    }
                }

                return false;
            }
        }

        /// <summary>
        /// Gets or sets the left adjustment.
        /// </summary>
        public virtual INullableBooleanAdjustmentViewModel LeftAdjustment
        {
            get => _leftAdjustment;
            set
            {
                // Comparison on an interface type is by reference, so assigning the same instance
                // again does nothing and raises nothing.
                if (_leftAdjustment != value)
                {
                    // The old adjustment is unsubscribed before it is replaced, so its later
                    // changes no longer reach this object or raise IsEnabled here.
                    if (_leftAdjustment != null)
                    {
                        _leftAdjustment.PropertyChanged -=
                            BooleanAdjustmentViewModel_PropertyChanged;
                    }

                    _leftAdjustment = value;

                    if (_leftAdjustment != null)
                    {
                        _leftAdjustment.PropertyChanged +=
                            BooleanAdjustmentViewModel_PropertyChanged;
                    }

                    // Both notifications are raised explicitly because this setter does not go
                    // through SetProperty.
                    OnPropertyChanged(nameof(IsEnabled));
                    OnPropertyChanged(nameof(LeftAdjustment));
                }
            }
        }

        /// <summary>
        /// Gets or sets the right adjustment.
        /// </summary>
        public virtual INullableBooleanAdjustmentViewModel RightAdjustment
        {
            get => _rightAdjustment;
            set
            {
                if (_rightAdjustment != value)
                {
                    if (_rightAdjustment != null)
                    {
                        _rightAdjustment.PropertyChanged -=
                            BooleanAdjustmentViewModel_PropertyChanged;
                    }

                    _rightAdjustment = value;

                    if (_rightAdjustment != null)
                    {
                        _rightAdjustment.PropertyChanged +=
                            BooleanAdjustmentViewModel_PropertyChanged;
                    }

                    OnPropertyChanged(nameof(IsEnabled));
                    OnPropertyChanged(nameof(RightAdjustment));
                }
            }
        }

        public virtual INullableBooleanAdjustmentViewModel ActiveAdjustment
        {
            get => _activeAdjustment;
            // This value is only stored and announced; it is not tied to LeftAdjustment,
            // RightAdjustment or CurrentSide.
            set => SetProperty(ref _activeAdjustment ,value);
        }
        
        

        /// <summary>
        /// Get the adjustment for the specified side.
        /// </summary>
        /// <param name="side"></param>
        /// <returns></returns>
        public INullableBooleanAdjustmentViewModel GetAdjustment(FittingSide side)
        {
            // Any side other than Right, such as Left, Binaural or None, maps to the left
            // adjustment.
            return side == FittingSide.Right ? RightAdjustment : LeftAdjustment;
        }
        
        private void BooleanAdjustmentViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only IsEnabled is forwarded; other property changes on a side, such as IsSelected,
            // raise nothing here.
            if (e.PropertyName == nameof(INullableBooleanAdjustmentViewModel.IsEnabled))
            {
                OnPropertyChanged(nameof(IsEnabled));
            }
        }

        private bool? IsSelectedSide(FittingSide side)
        {
            var adjustment = side == FittingSide.Right ? RightAdjustment : LeftAdjustment;
            return adjustment?.IsSelected;
        }

        /// <summary>
        /// Gets or sets if a sample has been successfully previewed.
        /// </summary>
        public bool IsPreviewed
        {
            get => _isPreviewed;
            set
            {
                // Unlike the properties that use SetProperty, every assignment here raises
                // IsPreviewed, even when the value is unchanged.
                _isPreviewed = value;
                OnPropertyChanged(nameof(IsPreviewed));
            }
        }
        
        public event PropertyChangedEventHandler PropertyChanged;
        protected bool SetProperty<T>(ref T storage, T value, [CallerMemberName] string propertyName = null)
        {
            var retValue = false;

            // object.Equals handles null on either side and uses a type's own Equals, so an enum
            // such as FittingSide compares by value.
            if (!Equals(storage, value))
            {
                storage = value;
                retValue = true;

                OnPropertyChanged(propertyName);
            }

            return retValue;
        }

        protected virtual void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
