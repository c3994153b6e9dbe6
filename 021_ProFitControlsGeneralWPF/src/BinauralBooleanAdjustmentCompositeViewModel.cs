using System.Collections.Generic;
using ProFit.Framework.Components;
using Zenrovio.Shared.Framework.MVVM;

using ComponentFrameworkData = PRINOZO.Common.ComponentFramework.Data;

namespace ProFit.Controls.General.WPF
{
    /// <summary>
    /// Represents complete binaural boolean adjustment - a separate boolean adjustment
    /// for the left and the right side.
    /// </summary>
    public class BinauralBooleanAdjustmentCompositeViewModel : BaseNotifyPropertyChanged
    {
        /// <summary>
        /// ShowImageSide depends on this, both adjustments' IsSelected, and the two image flags;
        /// each setter that changes them calls RefreshShowImageSide.
        /// </summary>
        private FittingSide _currentSide;
        private FittingSide _showImageSide = FittingSide.None;
        private bool _showImageWhenSingleSide = false;
        private bool _neverShowImage = false;
        private IBooleanAdjustmentViewModel _leftAdjustment;
        private IBooleanAdjustmentViewModel _rightAdjustment;
        private IBooleanAdjustmentViewModel _activeAdjustment;
        private bool _isPreviewed;

        /// <summary>
        /// Gets or sets the currently active fitting side.
        /// </summary>
        public virtual FittingSide CurrentSide
        {
            get => _currentSide;
            set
            {
                if (SetProperty(ref _currentSide, value, nameof(CurrentSide)))
                {
                    RefreshShowImageSide();
                    OnPropertyChanged(nameof(IsEnabled));
                }
            }
        }

        /// <summary>
        /// Gets the side for which to show an image. Composed of <see cref="CurrentSide"/>, <see cref="LeftAdjustment"/> and <see cref="RightAdjustment"/>.
        /// </summary>
        public virtual FittingSide ShowImageSide
        {
            get => _showImageSide;
            private set => SetProperty(ref _showImageSide, value, nameof(ShowImageSide));
        }

        /// <summary>
        /// Gets or sets a flag indicating if an image should be shown when we only have a single
        /// side for an adjustment and that side is selected.
        /// 
        /// This influences <see cref="ShowImageSide"/>.
        /// </summary>
        public virtual bool ShowImageWhenSingleSide
        {
            get => _showImageWhenSingleSide;
            set
            {
                if (SetProperty(ref _showImageWhenSingleSide, value, nameof(ShowImageWhenSingleSide)))
                {
                    RefreshShowImageSide();
                }
            }
        }

        /// <summary>
        /// Gets or sets a flag indicating if an image should never be shown.
        /// 
        /// This influences <see cref="ShowImageSide"/>.
        /// </summary>
        public virtual bool NeverShowImage
        {
            get => _neverShowImage;
            set
            {
                if (SetProperty(ref _neverShowImage, value, nameof(NeverShowImage)))
                {
                    RefreshShowImageSide();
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
                // True if any single side covered by CurrentSide has an enabled adjustment; a null
                // adjustment counts as disabled.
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
        public virtual IBooleanAdjustmentViewModel LeftAdjustment
        {
            get => _leftAdjustment;
            set
            {
                // Unhooks the old adjustment before hooking the new, so replaced view models stop
                // driving this composite and are not double-subscribed.
                if (_leftAdjustment != value)
                {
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

                    // Recomputed because the replaced side may have had a different IsSelected.
                    RefreshShowImageSide();
                    OnPropertyChanged(nameof(IsEnabled));
                    OnPropertyChanged(nameof(LeftAdjustment));
                }
            }
        }

        /// <summary>
        /// Gets or sets the right adjustment.
        /// </summary>
        public virtual IBooleanAdjustmentViewModel RightAdjustment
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

                    RefreshShowImageSide();
                    OnPropertyChanged(nameof(IsEnabled));
                    OnPropertyChanged(nameof(RightAdjustment));
                }
            }
        }

        public virtual IBooleanAdjustmentViewModel ActiveAdjustment
        {
            get => _activeAdjustment;
            // Not tied to CurrentSide or the left/right adjustments; callers keep it consistent.
            set => SetProperty(ref _activeAdjustment ,value, nameof(ActiveAdjustment));
        }
        
        

        /// <summary>
        /// Get the adjustment for the specified side.
        /// </summary>
        /// <param name="side"></param>
        /// <returns></returns>
        public IBooleanAdjustmentViewModel GetAdjustment(FittingSide side)
        {
            // Any side other than Right, including Both and None, maps to the left adjustment.
            return side == FittingSide.Right ? RightAdjustment : LeftAdjustment;
        }

        /// <summary>
        /// Get the adjustment for the specified side.
        /// </summary>
        /// <param name="side"></param>
        /// <returns></returns>
        public IBooleanAdjustmentViewModel GetAdjustment(ComponentFrameworkData.Side side)
        {
            return side == ComponentFrameworkData.Side.Right ? RightAdjustment : LeftAdjustment;
        }

        private void BooleanAdjustmentViewModel_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // Only IsSelected and IsEnabled changes are relayed; other adjustment property changes
            // do not reach this composite's listeners.
            if (e.PropertyName == nameof(IBooleanAdjustmentViewModel.IsSelected))
            {
                RefreshShowImageSide();
            }

            if (e.PropertyName == nameof(IBooleanAdjustmentViewModel.IsEnabled))
            {
                OnPropertyChanged(nameof(IsEnabled));
            }
        }

        /// <summary>
        /// Updates the display state.
        /// </summary>
        private void RefreshShowImageSide()
        {
            // Example: CurrentSide Both, left selected, right not, gives Left; neither selected
            // gives None.
            var showImageSide = FittingSide.None;

            // NeverShowImage wins over every other rule.
            if (!NeverShowImage)
            {
                if (CurrentSide == FittingSide.Binaural)
                {
                    if (IsSelectedSide(FittingSide.Left) == true)
                    {
                        if (IsSelectedSide(FittingSide.Right) == true)
                        {
                            showImageSide = FittingSide.Binaural;
                        }
                        else
                        {
                            showImageSide = FittingSide.Left;
                        }
                    }
                    else if (IsSelectedSide(FittingSide.Right) == true)
                    {
                        showImageSide = FittingSide.Right;
                    }
                }
                else if (ShowImageWhenSingleSide && (new SideHelper(CurrentSide).IsSingleSide) && IsSelectedSide(CurrentSide) == true)
                {
                    showImageSide = CurrentSide;
                }
            }

            ShowImageSide = showImageSide;
        }

        private bool IsSelectedSide(FittingSide side)
        {
            var adjustment = side == FittingSide.Right ? RightAdjustment : LeftAdjustment;
            // A missing adjustment counts as not selected.
            return adjustment != null ? adjustment.IsSelected : false;
        }

        /// <summary>
        /// Gets or sets if a sample has been successfully previewed.
        /// </summary>
        public bool IsPreviewed
        {
            get => _isPreviewed;
            set => SetProperty(ref _isPreviewed, value, nameof(IsPreviewed));
        }

        /// <summary>
        /// Gets all adjustments view models available in this container.
        /// </summary>
        public IEnumerable<IBooleanAdjustmentViewModel> Adjustments
        {
            get
            {
                // Yields only the adjustments that are set, left before right, evaluated afresh on
                // each enumeration.
                if (LeftAdjustment != null)
                {
                    yield return LeftAdjustment;
                }
                
                if (RightAdjustment != null)
                {
                    yield return RightAdjustment;
                }
            }
        }
    }
}
