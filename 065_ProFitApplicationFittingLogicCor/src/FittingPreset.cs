using System;
using PRINOZO.VirtualFitting.ComponentFramework.Data;
using PRINOZO.VirtualFitting.Features.Framework.Adjustments;
using ProFit.Framework.Utils;

namespace ProFit.Application.FittingLogicCore
{
    /// <summary>
    /// This class represents a fitting preset for a fitting instrument (hearing aid)
    /// </summary>
    public class FittingPreset
    {
        #region Fitting Instrument

        /// <summary>
        /// Gets the fitting instrument this preset belongs to.
        /// </summary>
        public IFittingInstrument FittingInstrument { get; private set; }

        #endregion

        #region Environment Adjustment

        /// <summary>
        /// Gets the current environment adjustment.
        /// </summary>
        public IAdjustment<EnvironmentName> CurrentEnvironmentAdjustment { get; private set; }
        
        #endregion

        #region Is Enabled

        /// <summary>
        /// Backing field so the setter can raise events only on a real change.
        /// </summary>
        private bool _IsEnabled;
        /// <summary>
        /// Gets a value indicating whether the backing preset is enabled.
        /// </summary>
        public bool IsEnabled
        {
            get { return _IsEnabled; }
            private set
            {
                if (_IsEnabled != value)
                {
                    _IsEnabled = value;
                    // The change event fires before the model curves are refreshed, and neither
                    // runs when the value is unchanged.
                    IsEnabledChanged?.Invoke(this, EventArgs.Empty);
                    FittingInstrument.ForceModelCurvesChangedEvent();
                }
            }
        }

        /// <summary>
        /// Occurs when the IsEnabled property changes
        /// </summary>
        public event EventHandler IsEnabledChanged;
        #endregion

        #region Preset Index
        /// <summary>
        /// The index of the current preset
        /// </summary>
        public int CurrentPresetIndex { get; private set; }
        #endregion

        #region Ctor
        /// <summary>
        /// Initializes a new instance of the <see cref="FittingPreset"/> class.
        /// </summary>
        /// <param name="fittingInstrument">The fitting instrument.</param>
        public FittingPreset(IFittingInstrument fittingInstrument)
        {
            FittingInstrument = fittingInstrument;
        }
        #endregion

        #region Methods

        /// <summary>
        /// Rebinding first detaches the handler from the previous adjustment, so repeated calls
        /// never stack subscriptions.
        /// </summary>
        internal void BindToPreset(int presetIndex)
        {
            UnbindFromPreset();

            CurrentPresetIndex = presetIndex;

            // If the preset has no environments feature, the adjustment stays null and IsEnabled
            // keeps its previous value.
            CurrentEnvironmentAdjustment = PresetUtils.GetEnvironmentsFeaturePreset(FittingInstrument.VirtualHearingAid, CurrentPresetIndex)?.Environment;
            if (CurrentEnvironmentAdjustment != null)
            {
                CurrentEnvironmentAdjustment.PositionChanged += CurrentEnvironmentFeaturePreset_PositionChanged;
                // The transaction groups the enabled change and the model/targets refresh into one
                // event batch.
                using (FittingInstrument.CreateEventTransaction())
                {
                    IsEnabled = PresetUtils.IsPresetEnabled(FittingInstrument.VirtualHearingAid, CurrentPresetIndex);
                    FittingInstrument.ForceModelAndTargetsChangedEvent();
                }
            }
        }

        /// <summary>
        /// The adjustment reference is kept after unbinding; only the handler is removed.
        /// </summary>
        internal void UnbindFromPreset()
        {
            if (CurrentEnvironmentAdjustment != null)
            {
                CurrentEnvironmentAdjustment.PositionChanged -= CurrentEnvironmentFeaturePreset_PositionChanged;
            }
        }
        #endregion

        #region Event Methods
        private void CurrentEnvironmentFeaturePreset_PositionChanged(object sender, PositionChangedEventArgs<EnvironmentName> e)
        {
            // Any move of the environment position re-reads the enabled state from the virtual
            // hearing aid.
            IsEnabled = PresetUtils.IsPresetEnabled(FittingInstrument.VirtualHearingAid, CurrentPresetIndex);
            FittingInstrument.ForceModelAndTargetsChangedEvent();
        }
        #endregion
    }
}
