/*
 * Holds the left and right performance texts of a binaural indicator view model and derives from
 * them whether one shared text is shown and which text that is. Changes of the current side
 * re-raise property notifications for all derived members, so bindings re-read them. The
 * subscription made in the constructor is only removed by Dispose, which uses the same context's
 * side provider.
 */
using ProFit.Framework.Components;
using ProFit.Framework.Utils;
using System;

namespace ProFit.Application.FittingViews.Indicators
{
    public abstract class PerformanceStringContext : BinauralFittingViewModel, IDisposable
    {
        private string _rightPerformanceText;
        private string _leftPerformanceText;

        protected PerformanceStringContext(IFittingViewModelContext context)
            : base(context)
        {
           // Unsubscribed in Dispose; without that call the provider keeps this instance
           // reachable.
           context.CurrentSideProvider.CurrentSideChanged += CurrentSideProvider_CurrentSideChanged;
        }

        private void CurrentSideProvider_CurrentSideChanged(object sender, EventArgs e)
        {
            RefreshProperties();
            
        }

        protected void RefreshProperties()
        {
            this.OnPropertyChanged(nameof(RightPerformanceText));
            this.OnPropertyChanged(nameof(LeftPerformanceText));
            this.OnPropertyChanged(nameof(SinglePerformanceText));
            this.OnPropertyChanged(nameof(UseSinglePerformanceText));
            this.OnPropertyChanged(nameof(EnabledSide));
            this.OnPropertyChanged(nameof(VisibleSide));
        }

        public virtual void Dispose()
        {
            ViewModelContext.CurrentSideProvider.CurrentSideChanged -= CurrentSideProvider_CurrentSideChanged;
        }

        public string SinglePerformanceText
        {
            get
            {
                // Left wins unless null or empty, for example left "" and right "12 dB" gives "12
                // dB"; with both empty the right value, possibly null, is returned.
                if (string.IsNullOrEmpty(LeftPerformanceText))
                {
                    return RightPerformanceText;
                }
                return LeftPerformanceText;
            }
        }

        public string RightPerformanceText
        {
            get
            {
                return _rightPerformanceText;
            }
            set
            {
                // The derived properties have no setters, so each text setter must raise their
                // notifications itself.
                this.SetProperty(ref _rightPerformanceText, value);
                this.OnPropertyChanged(nameof(SinglePerformanceText));
                this.OnPropertyChanged(nameof(UseSinglePerformanceText));
            }
        }

        public string LeftPerformanceText
        {
            get
            {
                return _leftPerformanceText;
            }
            set
            {
                this.SetProperty(ref _leftPerformanceText, value);
                this.OnPropertyChanged(nameof(SinglePerformanceText));
                this.OnPropertyChanged(nameof(UseSinglePerformanceText));
            }
        }

        public bool UseSinglePerformanceText
        {
            get
            {
                // Two null texts also count as equal, so an unset pair shows the single text.
                return VisibleSide.IsSingleSide() || (RightPerformanceText == LeftPerformanceText);
            }
        }

        /// <summary>
        /// Visible and enabled side both mirror CurrentSide, so they always match.
        /// </summary>
        public FittingSide VisibleSide
        {
            get
            {
                return CurrentSide;
            }
        }

        public FittingSide EnabledSide
        {
            get
            {
                return CurrentSide;
            }
        }

    }
}
