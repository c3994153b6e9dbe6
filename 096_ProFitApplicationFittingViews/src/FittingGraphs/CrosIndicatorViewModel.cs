using ProFit.Application.FittingLogicCore;
using ProFit.Application.FittingViews;
using ProFit.Framework.Components;
using System;
using System.ComponentModel.Composition;
using PRINOZO.Common.ComponentFramework;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.VirtualFitting.Features.CROS;
using PRINOZO.VirtualFitting.Features.Framework.Adjustments;
using ProFit.Framework.Utils;
using ProFitStringEnums;

namespace ProFit.Application.FittingViews.FittingGraphs
{
    #region Class CrosIndicatorViewModel
    /// <summary>
    /// Defines the CrosIndicatorViewModel class.
    /// </summary>
    /// <seealso cref="BinauralFittingViewModel" />
	[Export]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    public class CrosIndicatorViewModel : BinauralFittingViewModel
    {
        /// <summary>
        /// Preset of the current memory whose mode change event is subscribed; null when there is
        /// no CROS feature or no preset for that memory.
        /// </summary>
        private ICrosFeaturePreset _crosFeaturePreset;
        public FittingGraphViewModel FittingGraphViewModel { get; internal set; }
        #region Constructors
        /// <summary>
        /// Initializes a new instance of the <see cref="CrosIndicatorViewModel" /> class.
        /// </summary>
        /// <param name="vmContext">The view model context.</param>
        /// <remarks>Called by MEF to instantiate the class when the PartManager is composed.</remarks>
        [ImportingConstructor]
        public CrosIndicatorViewModel(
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
        /// Gets or sets the current memory index provider.
        /// </summary>
        /// <value>The current memory index provider.</value>
        /// <remarks>Imported by MEF when the PartManager is composed.</remarks>
        [Import]
        public ICurrentMemoryIndexProvider CurrentMemoryIndexProvider { get; set; }
        /// <summary>
        /// Gets the fitting instrument for the side.
        /// </summary>
        /// <value>The fitting instrument.</value>
        public IFittingInstrument FittingInstrument { get => Instruments[this.Side]; }
        #endregion Properties

        #region Methods
        /// <summary>
        /// Sets itself to be active. Always called after its part is imported by PartManager
        /// (via importer), and after the importer is added to the Layout.
        /// </summary>
        protected override void SetActive()
        {
            base.SetActive();

            // Subscribes to the preset of the memory current at activation; memory changes later
            // move the subscription.
            SubscribeToCrosAdjustmentChanged();
            CurrentMemoryIndexProvider.CurrentMemoryIndexChanged += CurrentMemoryIndexProvider_CurrentMemoryIndexChanged;

            // Both strings depend on the preset just subscribed, so the bindings are refreshed
            // once on activation.
            this.OnPropertyChanged(nameof(CrosSetting));
            this.OnPropertyChanged(nameof(CrosSettingDescription));
        }

        /// <summary>
        /// Sets itself to be inactive. Always called after its importer is removed from the
        /// Layout, and before it's removed from the PartContainer via PartManager.
        /// </summary>
        protected override void SetInactive()
        {
            // Unlike the other view models here, the base is deactivated first and the handlers
            // are detached afterwards.
            base.SetInactive();

            CurrentMemoryIndexProvider.CurrentMemoryIndexChanged -= CurrentMemoryIndexProvider_CurrentMemoryIndexChanged;
            UnsubscribeToCrosAdjustmentChanged();
        }

        private void CurrentMemoryIndexProvider_CurrentMemoryIndexChanged(object sender, EventArgs e)
        {
            // Unsubscribe must come first: it clears the stored preset, and skipping it would
            // leave a handler on the old memory's preset.
            UnsubscribeToCrosAdjustmentChanged();
            SubscribeToCrosAdjustmentChanged();
            
            this.OnPropertyChanged(nameof(CrosSetting));
            this.OnPropertyChanged(nameof(CrosSettingDescription));
        }

        private void SubscribeToCrosAdjustmentChanged()
        {
            // The virtual hearing aid is dereferenced without a null check, so it must exist
            // whenever this runs.
            var crosFeature = FittingInstrument.VirtualHearingAid.GetComponent<ICrosFeature>();
            if (crosFeature != null)
            {
                // The preset is picked by the current memory index, so the index must be valid for
                // the feature's presets.
                _crosFeaturePreset = crosFeature.FeaturePresets[CurrentMemoryIndexProvider.CurrentMemoryIndex];
                if (_crosFeaturePreset != null)
                {
                    _crosFeaturePreset.CrosBiCrosMode.PositionChanged += CrosBiCrosMode_PositionChanged;
                }
            }
        }

        private void UnsubscribeToCrosAdjustmentChanged()
        {
            if (_crosFeaturePreset != null)
            {
                _crosFeaturePreset.CrosBiCrosMode.PositionChanged -= CrosBiCrosMode_PositionChanged;
            }
            // Cleared even when nothing was subscribed, so the getters return empty until the next
            // subscription.
            _crosFeaturePreset = null;
        }

        private void CrosBiCrosMode_PositionChanged(object sender, PositionChangedEventArgs<CrosBiCrosMode> e)
        {
            this.OnPropertyChanged(nameof(CrosSetting));
            this.OnPropertyChanged(nameof(CrosSettingDescription));
        }

        /// <summary>
        /// Gets the CROS status string to be shown on the CROS indicator.
        /// </summary>
        /// <value>The CROS setting.</value>
        public string CrosSetting
        {
            get
            {
                // Hearing-aid-only mode and a missing preset both show no label.
                if (_crosFeaturePreset?.CrosBiCrosMode == null ||
                    _crosFeaturePreset.CrosBiCrosMode.Position == CrosBiCrosMode.HearingAidOnly)
                {
                    return string.Empty;
                }
                return _crosFeaturePreset.CrosBiCrosMode.GetCatLabelForCurrentPosition();
            }
        }

        public string CrosSettingDescription 
        {
            get
            {
                // Same empty rule as CrosSetting so the label and description always appear
                // together.
                if (_crosFeaturePreset?.CrosBiCrosMode == null ||
                    _crosFeaturePreset.CrosBiCrosMode.Position == CrosBiCrosMode.HearingAidOnly)
                {
                    return string.Empty;
                }
                else if (_crosFeaturePreset.CrosBiCrosMode.Position == CrosBiCrosMode.Cros)
                {
                    return UITranslator.GetString(ProFitStringKeys.CROS);
                }

                // Any position other than hearing aid only or CROS is described as BiCROS.
                return UITranslator.GetString(ProFitStringKeys.Bicros);
            }
        }
        #endregion Methods
    }
    #endregion Class
}
