using ProFit.Application.FittingLogicCore;
using ProFit.Application.FittingViews;
using ProFit.Framework.Components;
using System.ComponentModel.Composition;
using FittingSide = ProFit.Framework.Components.FittingSide;
using LevelUnit = PRINOZO.VirtualFitting.ComponentFramework.Data.LevelUnit;

namespace ProFit.Application.FittingViews.FittingGraphs
{
    #region Class CautionRegionViewModel
    /// <summary>
    /// Defines the CautionRegionViewModel class.
    /// </summary>
    /// <seealso cref="BinauralFittingViewModel" />
    [Export]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    public class CautionRegionViewModel : BinauralFittingViewModel
    {
        #region Constructors
        /// <summary>
        /// Initializes a new instance of the <see cref="CautionRegionViewModel"/> class.
        /// </summary>
        /// <param name="vmContext">The view model context.</param>
        /// <remarks>Called by MEF to instantiate the class when the PartManager is composed.</remarks>
        [ImportingConstructor]
        public CautionRegionViewModel(
            IFittingViewModelContext vmContext)
            : base(vmContext)
        {
        }
        #endregion Constructors

        #region Properties
        /// <summary>
        /// Gets the side.
        /// </summary>
        /// <value>The side.</value>
        /// <remarks>Imported by MEF when the PartManager is composed.</remarks>
        [Import]
        public FittingSide Side { get; set; }
        /// <summary>
        /// Gets the fitting instrument for the side.
        /// </summary>
        /// <value>The fitting instrument.</value>
        private IFittingInstrument FittingInstrument { get => Instruments[this.Side]; }
        #endregion Properties

        #region Methods
        /// <summary>
        /// Sets itself to be active. Always called after its part is imported by PartManager
        /// (via importer), and after the importer is added to the Layout.
        /// </summary>
        protected override void SetActive()
        {
            // The base is activated before subscribing, so the instrument lookup below runs
            // against an already active view model.
            base.SetActive();

            // The handler is attached before the first refresh, so a model change arriving right
            // after activation is not lost. SetInactive detaches the same handler; keep the two in
            // step or the instance stays reachable from the instrument.
            this.FittingInstrument.FittingDataChanged += FittingInstrument_FittingDataChanged;
            RefreshIsShowing();
        }

        /// <summary>
        /// Sets itself to be inactive. Always called after its importer is removed from the
        /// Layout, and before it's removed from the PartContainer via PartManager.
        /// </summary>
        protected override void SetInactive()
        {
            // Detached before the base is deactivated, so no refresh can run on a view model that
            // is going inactive.
            this.FittingInstrument.FittingDataChanged -= FittingInstrument_FittingDataChanged;

            base.SetInactive();
        }

        /// <summary>
        /// Handles the FittingDataChanged event of the FittingInstrument control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="FittingDataChangedEventArgs"/> instance containing the event data.</param>
        private void FittingInstrument_FittingDataChanged(object sender, FittingDataChangedEventArgs e)
        {
            // Only model changes are handled; other fitting data changes leave IsShowing as it is.
            if (e.ModelChanged)
            {
                RefreshIsShowing();
            }
        }

        /// <summary>
        /// Modifies the IsShowing property and raises the PropertyChanged event.
        /// </summary>
        private void RefreshIsShowing()
        {
            // Without a virtual hearing aid there is no output to compare, and outside SPL level
            // units the caution region is never shown.
            if (FittingInstrument.VirtualHearingAid == null || FittingInstrument.ModelAndTargetParameters.LevelUnit != LevelUnit.dBSPL){
                IsShowing = false;
            }
            else {
                // Shown when the matrix output reaches the warning level; the comparison is
                // inclusive, so output exactly at the level shows the region.
                IsShowing = FittingInstrument.VirtualHearingAid.HearingAidConfiguration.Matrix.Output >= CommonFittingDataFunctions.FDA_WARNING_LEVEL;
            }

            // IsShowing is an auto-property that raises nothing on its own, so the change must be
            // announced here for the binding to update.
            this.OnPropertyChanged("IsShowing");
        }
        #endregion Methods

        #region IsShowing Property
        /// <summary>
        /// Gets a value indicating whether this instance is showing.
        /// </summary>
        /// <value>
        /// <c>true</c> if this instance is showing; otherwise, <c>false</c>.
        /// </value>
        public bool IsShowing { get; set; }
        #endregion IsShowing Property
    }
    #endregion Class
}
