namespace ProFit.Application.FittingViews.FittingSummary.Status
{
    using PRINOZO.Common.ComponentFramework.Data;
    using Zenrovio.Shared.Framework.MVVM;
    using System;

    /// <summary>
    /// Base class to represent a ViewModel for a status line in the View Settings area on the Fitting Summary --- used as a base for all adjustable statuses
    /// </summary>
    public class MonauralStatusObjectViewModel : PropertyChangedViewModel, 
        IDisposable
    {
        /// <summary>
        /// Backing field for IsSideCurrent so that changes raise property notifications.
        /// </summary>
        private bool _IsSideCurrent;

        /// <summary>
        /// The side is fixed at construction; a view model never switches ears.
        /// </summary>
        public MonauralStatusObjectViewModel(Side side)
        {
            Side = side;
        }

        /// <summary>
        /// The side this status represents
        /// </summary>
        public Side Side { get; private set; }

        /// <summary>
        /// Set by derived classes; StatusViewModel picks its adjustment template from the presence
        /// of adjustments, not from this value.
        /// </summary>
        public AdjustmentSupport AdjustmentSupport { get; set; }

        /// <summary>
        /// Whether or not an image is available for this adjustment status
        /// </summary>
        public bool ImageSupport { get; set; }
        
        /// <summary>
        /// True if the adjustment on this controller is for the current side, false otherwise (e.g. Left adjustment on Right controller is false)
        /// </summary>
        public bool IsSideCurrent
        {
            get => _IsSideCurrent;
            set => SetProperty(ref _IsSideCurrent, value);
        }

        /// <summary>
        /// Dispose function in derived classes 
        /// </summary>
        public virtual void Dispose()
        {
        }
    }
}
