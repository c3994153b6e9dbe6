using ProFit.Framework.Components;
using Zenrovio.Shared.Framework.MVVM; 

namespace ProFit.Controls.General.WPF
{
    /// <summary>
    /// Represents complete binaural option adjustment - a separate option adjustment
    /// for the left and the right side.
    /// </summary>
    public class BinauralOptionAdjustmentCompositeViewModel : BaseNotifyPropertyChanged
    {
        private FittingSide _currentSide;

        /// <summary>
        /// Gets or sets the currently active fitting side.
        /// </summary>
        public FittingSide CurrentSide
        {
            get => _currentSide;
            // Only CurrentSide notifies; the adjustment properties are plain and raise no change
            // events.
            set => SetProperty(ref _currentSide ,value, nameof(CurrentSide));
        }
        
        /// <summary>
        /// Gets or sets the left adjustment.
        /// </summary>
        public IOptionAdjustmentViewModel LeftAdjustment { get; set; }

        /// <summary>
        /// Gets or sets the right adjustment.
        /// </summary>
        public IOptionAdjustmentViewModel RightAdjustment { get; set; }

		public IOptionAdjustmentViewModel ActiveAdjustment { get; set; }

		/// <summary>
		/// Both and any other value return null, unlike the boolean composites which fall back to
		/// left.
		/// </summary>
		public IOptionAdjustmentViewModel AdjustmentForSide(FittingSide side)
		{
			if (side == FittingSide.Left)
				return LeftAdjustment;

			if (side == FittingSide.Right)
				return RightAdjustment;

			return null;
		}
    }
}
