/*
 * Drives a progress bar and its status caption while a two-sided operation reports a percentage
 * for each side. Each UpdateProgress call stores the percentage and then picks a caption: the
 * start text, a building-firmware text that names the side, or the complete text at 100. The last
 * side reported is kept in a field, so a change of side rewrites the caption.
 */
using System.ComponentModel.Composition;
using ProFit.Framework.Components;

namespace ProFit.Application.FittingViews.SwapFit
{
    /// <summary>
    /// Non-shared, so every import gets its own instance and its own progress state.
    /// </summary>
    [Export]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    public class ProgressViewModel : BinauralFittingViewModel
    {
        [ImportingConstructor]
        public ProgressViewModel(IFittingViewModelContext context)
            : base(context)
        {
            ProgressBarStatus = UITranslator.GetString(ProFitStringEnums.ProFitStringKeys.progress_view_start);
        }


        /// <summary>
        /// Update the progress bar to reflect the progression.
        /// </summary>
        /// <param name="percentComplete">progress percent complete.</param>
        public void UpdateProgress(int percentComplete, FittingSide side)
        {
            // Stored first, so the reset check below sees the new percentage, not the previous
            // one.
            CurrentProgress = percentComplete;

            if (ShouldResetProgressStatusToZero(side))
            {
                this.ProgressBarStatus = UITranslator.GetString(ProFitStringEnums.ProFitStringKeys.progress_view_start);
            }
            else if (AreStartingProgressOrSwitchingSides(side))
            {
                _Side = side;
                this.ProgressBarStatus = UITranslator.GetString(ProFitStringEnums.ProFitStringKeys.information_stream_get_building_firmware) + " - " + (side == FittingSide.Right ? UITranslator.GetString(ProFitStringEnums.ProFitStringKeys.progress_view_side_right) : UITranslator.GetString(ProFitStringEnums.ProFitStringKeys.progress_view_side_left));
            }

            // Checked last, so the complete text replaces any caption chosen above.
            if (percentComplete == 100)
            {
                this.ProgressBarStatus = UITranslator.GetString(ProFitStringEnums.ProFitStringKeys.progress_view_complete);
            }
        }

        /// <summary>
        /// Compares against the translated start string, so the caption itself serves as the marker
        /// that building has not begun.
        /// </summary>
        private bool AreStartingProgressOrSwitchingSides(FittingSide side)
        {
            return this.ProgressBarStatus == UITranslator.GetString(ProFitStringEnums.ProFitStringKeys.progress_view_start) || _Side != side;          
        }

        private bool ShouldResetProgressStatusToZero(FittingSide side)
        {
            return this.CurrentProgress == 0 && side == FittingSide.Left;
        }

        /// <summary>
        /// Starts as Left, so a first report for Right counts as a switch of side.
        /// </summary>
        FittingSide _Side = FittingSide.Left;

        /// <summary>
        /// Gets or sets the current progress.
        /// </summary>
        /// <value>
        /// The current progress.
        /// </value>
        public int CurrentProgress
        {
            get { return _currentProgress; }
            set { SetProperty(ref _currentProgress, value, "CurrentProgress"); }
        }

        /// <summary>
        /// Gets or sets the progress bar status.
        /// </summary>
        /// <value>
        /// The progress bar status.
        /// </value>
        public string ProgressBarStatus
        {
            get { return _progressBarStatus; }
            set { SetProperty(ref _progressBarStatus, value, "ProgressBarStatus"); }
        }

        #region Fields
        private string _progressBarStatus;
        private int _currentProgress;
        #endregion 
    }
}
