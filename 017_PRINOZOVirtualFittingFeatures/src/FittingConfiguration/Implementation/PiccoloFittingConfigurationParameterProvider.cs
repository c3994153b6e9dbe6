using System;
using System.Collections.Generic;
using System.Linq;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Common.Parameters;
using PRINOZO.TeldeLia.Parameters;
using PRINOZO.TeldeLia.Parameters.ManufacturerDataArea;
using PRINOZO.VirtualFitting.Features.Framework.ParameterValueProviders;
using ManufacturerDataArea = PRINOZO.TeldeLia.Parameters.ManufacturerDataArea;

namespace PRINOZO.VirtualFitting.Features.FittingConfiguration.Implementation
{
    /// <summary>
    /// Supplies Piccolo fitting configuration parameters. When constructed with
    /// onlyUseSideWirelessAndScifAdjustments set, none of the value providers are created, so the
    /// lock code, fitting time, firmware update and acoustic options members dereference null
    /// fields and fail.
    /// </summary>
    public class PiccoloFittingConfigurationParameterProvider : IFittingConfigurationParameterProvider
    {
        private readonly IParameterValueProvider<int> _hearingAidLockCode;
        private readonly IParameterValueProvider<bool> _isFirmwareUpdateInProgress;
        private readonly IParameterValueProvider<DateTimeOffset> _fittingTime;
        private readonly IParameterValueProvider<bool> _acousticOptionsPromptOccurred;
        private readonly ParameterIdentifier _targetMatchAppliedToStreamingMemoryParameter;

        /// <summary>
        /// Creates an instance of <see cref="PiccoloFittingConfigurationParameterProvider"/>.
        /// </summary>
        /// <param name="parameterValueProviderFactory">The <see cref="IParameterValueProviderFactory"/>.</param>
        /// <param name="onlyUseSideWirelessAndScifAdjustments">Indicates if the product will only have side and Wireless and Scif adjustments.</param>
        /// <param name="parameterAvailabilityProvider">Provides the <see cref="OppositeSidePairingParameterProvider"/> access to all of the available parameter names.</param>
        public PiccoloFittingConfigurationParameterProvider(IParameterValueProviderFactory parameterValueProviderFactory,
            bool onlyUseSideWirelessAndScifAdjustments,
            IParameterAvailabilityProvider parameterAvailabilityProvider)
        {
            // Everything that reads or writes device values is created only in this branch. The
            // identifier-only properties below work either way.
            if (!onlyUseSideWirelessAndScifAdjustments)
            {
                // This provider is used only here, to resolve the opposite-side pairing parameter
                // identifiers that are registered below.
                var oppositeSidePairingParameterProvider =
                    new OppositeSidePairingParameterProvider(parameterAvailabilityProvider);

                _hearingAidLockCode = parameterValueProviderFactory
                    .CreateParameterValueProvider<int>(ManufacturerDataArea.Mda.HearingAidLockCode);
                _isFirmwareUpdateInProgress = parameterValueProviderFactory
                    .CreateParameterValueProvider<bool>(ManufacturerDataArea.Mda.IsFirmwareUpdateInProgress);
                _fittingTime = parameterValueProviderFactory
                    .CreateParameterValueProvider<DateTimeOffset>(ManufacturerDataArea.Mda.FittingTime);
                _acousticOptionsPromptOccurred = parameterValueProviderFactory
                    .CreateParameterValueProvider<bool>(ManufacturerDataArea.Mda.AcousticOptionsPromptOccurred);

                // To avoid using the parameter AllowedToBeReadByAnyZenrovio I added the new parameter TargetMatchAppliedToStreamingMemory 
                // so the new R28 devices without the parameter AllowedToBeReadByAnyZenrovio could stop using it.  This step is necessary
                // for future security changes starting in R29. I didn't want to create the new parameter in PiccoloFittingConfigurationParameterProvider
                // and the SsiFittingConfigurationParameterProvider.
                _targetMatchAppliedToStreamingMemoryParameter = new ParameterIdentifier();

                // The value providers created from here on are not stored. The calls are made for
                // their effect on the factory, which gets providers for the opposite-side pairing
                // identity.
                parameterValueProviderFactory
                    .CreateParameterValueProvider<IEnumerable<int>>(oppositeSidePairingParameterProvider
                        .OppositeSidePairedIdentityResolvingKeyIdentifier);

                parameterValueProviderFactory
                    .CreateParameterValueProvider<IEnumerable<int>>(oppositeSidePairingParameterProvider
                        .LongTermKeyParameterIdentifier);

                parameterValueProviderFactory
                    .CreateParameterValueProvider<int>(oppositeSidePairingParameterProvider
                        .EncryptedDiversifierParameterIdentifier);

                parameterValueProviderFactory
                    .CreateParameterValueProvider<IEnumerable<int>>(oppositeSidePairingParameterProvider
                        .RandomValueParameterIdentifier);

                // The binaural set identity resolving key exists only on some devices, so its
                // provider is created only when the parameter is in the available list.
                if (parameterAvailabilityProvider.AvailableSimpleParameterNames.Contains(
                    oppositeSidePairingParameterProvider.OppositeSideBinauralSetIdentityResolvingKeyParameterIdentifier))
                {
                    parameterValueProviderFactory
                        .CreateParameterValueProvider<IEnumerable<byte>>(oppositeSidePairingParameterProvider
                            .OppositeSideBinauralSetIdentityResolvingKeyParameterIdentifier);
                }
            }
        }

        #region IFittingConfigurationParameterProvider Members

        /// <summary>
        /// The parameter which indicates that this is a demo hearing aid.
        /// </summary>
        public ParameterIdentifier IsDemoUnitParameter => ManufacturerDataArea.Mda.IsDemoUnit;

        /// <summary>
        /// The parameter which indicates that this hearing aid is SCIF allowed or not.
        /// </summary>
        public ParameterIdentifier IsScifAllowedParameter => ManufacturerDataArea.Mda.IsScifAllowed;

        /// <summary>
        /// The parameter which indicates that this hearing aid is SCIF enabled or not.
        /// </summary>
        public ParameterIdentifier IsScifEnabledParameter => ManufacturerDataArea.Mda.IsScifEnabled;

        /// <summary>
        /// The parameter which enables/disables the LEA Version 2 Bluetooth Low Energy profile.
        /// </summary>
        public ParameterIdentifier BleFeatureLea2EnableParameter => new ParameterIdentifier("BleSystem", "BleFeatureLea2Enable");

        /// <summary>
        /// The parameter which enables/disables the ASHA (android hearing aid audio streaming protocol).
        /// </summary>
        public ParameterIdentifier BleFeatureAshaEnableParameter => new ParameterIdentifier("BleSystem", "BleFeatureAshaEnable");

        /// <summary>
        /// The parameter which enables/disables the MFi (Apple iPhone make on Zenrovio hearing aid).
        /// </summary>
        public ParameterIdentifier BleFeatureMfiEnableParameter => new ParameterIdentifier("BleSystem", "BleFeatureMfiEnable");

        /// <summary>
        /// FOR FTM ONLY.  This parameter allows FTM to enable/disable the other Bluetooth features (LEA, ASHA, and MFi) 
        /// with a single parameter write.
        /// </summary>
        public ParameterIdentifier BleFeatureProgrammingOnlyEnableParameter => new ParameterIdentifier("BleSystem", "BleFeatureProgrammingOnlyEnable");

        /// <summary>
        /// The parameter which indicates that multiple hearing aids can be connected via Bluetooth.
        /// </summary>
        public ParameterIdentifier StandbyModeEnableParameter => new ParameterIdentifier("BleSystem", "StandbyModeEnable");

        /// <summary>
        /// The parameter which enable/disables the Bluetooth microphone feature.
        /// </summary>
        public ParameterIdentifier BleFeatureMicEnableParameter => new ParameterIdentifier("BleSystem", "BleFeatureMicEnable");

        /// <summary>
        /// The parameter which puts the hearing aid into Test mode for programming initialization.
        /// </summary>
        public ParameterIdentifier InUserTestModeParameter => ManufacturerDataArea.Mda.InUserTestMode;

        /// <summary>
        /// The parameter that indicates that the hearing aid is in Test mode for programming initialization.
        /// </summary>
        public ParameterIdentifier IsAidInTestModeParameter => ManufacturerDataArea.Mda.IsAidInTestMode;

        /// <summary>
        /// The parameter which indicates that a factory reset is in progress.
        /// </summary>
        public ParameterIdentifier IsResetToFactorySettingsInProgress => ManufacturerDataArea.Mda.IsResetSettingsInProgress;

        /// <summary>
        /// A hearing aid lock code.
        /// </summary>
        public int HearingAidLockCode
        {
            // Reads through the value provider that the constructor created. It is null when only
            // side, wireless and SCIF adjustments are used.
            get { return _hearingAidLockCode.ParameterValue; }
            set
            {
                _hearingAidLockCode.ParameterValue = value;
            }
        }

        /// <summary>
        /// This hearing aid's fitting time.
        /// </summary>
        public DateTimeOffset FittingTime
        {
            get { return _fittingTime.ParameterValue; }
            set
            {
                _fittingTime.ParameterValue = value;
            }
        }

        /// <summary>
        /// The parameter which indicates if a receiver change is in progress.
        /// </summary>
        public ParameterIdentifier ReceiverChangeInProgressParameter => ManufacturerDataArea.Mda.ReceiverChangeInProgress;

        /// <summary>
        /// Indicates that a firmware update is currently in progress.
        /// </summary>
        public bool IsFirmwareUpdateInProgress => _isFirmwareUpdateInProgress.ParameterValue;

        /// <summary>
        /// Indicates that the Acoustic Options have been shown.
        /// </summary>
        public bool AcousticOptionsPromptOccurred
        {
            get { return _acousticOptionsPromptOccurred.ParameterValue; }
            set
            {
                _acousticOptionsPromptOccurred.ParameterValue = value;
            }
        }

        /// <summary>
        /// The parameter which enables or disables the check for a conflict with the selected fitting formula.
        /// </summary>
        public ParameterIdentifier CheckForFittingFormulaConflict => ManufacturerDataArea.Mda.CheckForFittingFormulaConflict;

        /// <summary>
        /// The parameter which indicates if a target match has been applied to streaming memory.
        /// </summary>
        public ParameterIdentifier TargetMatchAppliedToStreamingMemoryParameter => _targetMatchAppliedToStreamingMemoryParameter;

        /// <summary>
        /// The parameter which determines if the instrument is allowed to programmed by Any Zenrovio Device.
        /// </summary>
        public ParameterIdentifier AllowedToBeReadByAnyZenrovioInspireParameter => ManufacturerDataArea.Mda.AllowedToBeReadByAnyZenrovioInspire;

        /// <summary>
        /// The parameter which indicates that the instrument has been changed in BestFit Pro.  
        /// </summary>
        public ParameterIdentifier IsChangedByBestFitProParameter => ManufacturerDataArea.Mda.IsChangedByBestFitPro;

        /// <summary>
        /// Returns the fitting progress in Inspire.
        /// </summary>
        public ParameterIdentifier FittingProgressParameter => ManufacturerDataArea.Mda.FittingProgress;

        #endregion
    }
}
