using System;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.VirtualFitting.Features.Framework.ParameterValueProviders;

namespace PRINOZO.VirtualFitting.Features.FittingConfiguration.Implementation
{
    /// <summary>
    /// Supplies SSI fitting configuration parameters using string identifiers. SCIF and BLE feature
    /// members throw NotImplementedException, so callers must not query them for SSI devices.
    /// </summary>
    public class SsiFittingConfigurationParameterProvider : IFittingConfigurationParameterProvider
    {
        private readonly IParameterValueProviderFactory _parameterValueProviderFactory;
        private readonly IParameterValueProvider<uint> _hearingAidLockCode;
        private readonly IParameterValueProvider<uint> _isFirmwareUpdateInProgress;
        private readonly IParameterValueProvider<DateTimeOffset> _fittingTime;
        private readonly IParameterValueProvider<bool> _receiverUpdatePromptOccurred;
        private readonly IParameterValueProvider<bool> _ventIsSetbyInspire;
        private readonly ParameterIdentifier _fittingProgressParameter;

        /// <summary>
        /// Creates an instance of <see cref="SsiFittingConfigurationParameterProvider"/>.
        /// </summary>
        /// <param name="parameterValueProviderFactory">The <see cref="IParameterValueProviderFactory"/>.</param>
        public SsiFittingConfigurationParameterProvider(IParameterValueProviderFactory parameterValueProviderFactory)
        {
            // Kept so that IsVentSetByInspire can create a fresh provider each time it is read.
            this._parameterValueProviderFactory = parameterValueProviderFactory;
            _hearingAidLockCode = parameterValueProviderFactory
                .CreateParameterValueProvider<uint>(new ParameterIdentifier("MDA_HearingAidLockCode"));

            // The firmware update status is stored as a uint. IsFirmwareUpdateInProgress treats
            // any nonzero value as in progress.
            _isFirmwareUpdateInProgress = parameterValueProviderFactory
                .CreateParameterValueProvider<uint>(new ParameterIdentifier("MDA_FirmwareUpdateStatus"));

            _fittingTime = parameterValueProviderFactory
                .CreateParameterValueProvider<DateTimeOffset>("MDA_FittingTime");

            _receiverUpdatePromptOccurred = parameterValueProviderFactory
                .CreateParameterValueProvider<bool>("MDA_ReceiverChangePromptOccurred");

            _ventIsSetbyInspire = parameterValueProviderFactory
                .CreateParameterValueProvider<bool>("MDA_IsVentSetByInspire");

            // There is no fitting progress parameter for SSI, so a default identifier is returned.
            _fittingProgressParameter = new ParameterIdentifier();

            // AcousticOptionsPromptOccurred is backed by two device flags that are written
            // together. If they disagree at construction, both are set to true, so one prompt on
            // either flag counts as the prompt having occurred.
            if (_receiverUpdatePromptOccurred.ParameterValue != _ventIsSetbyInspire.ParameterValue)
            {
                AcousticOptionsPromptOccurred = true;
            }
        }

        #region IFittingConfigurationParameterProvider Members

        /// <summary>
        /// The parameter which indicates that this is a demo hearing aid.
        /// </summary>
        public ParameterIdentifier IsDemoUnitParameter => new ParameterIdentifier("MDA_IsDemoUnit");

        /// <summary>
        /// The parameter which puts the hearing aid into Test mode for programming initialization.
        /// </summary>
        public ParameterIdentifier InUserTestModeParameter => new ParameterIdentifier("MDA_InUserTestMode");

        /// <summary>
        /// The parameter that indicates that the hearing aid is in Test mode for programming initialization.
        /// </summary>
        public ParameterIdentifier IsAidInTestModeParameter => new ParameterIdentifier("MDA_IsAidInTestMode");

        /// <summary>
        /// The parameter which indicates that a factory reset is in progress.
        /// </summary>
        public ParameterIdentifier IsResetToFactorySettingsInProgress => new ParameterIdentifier("MDA_IsResetSettingsInProgress");

        /// <summary>
        /// Returns the <see cref="IParameterValueProvider{T}"/> which can read the MDA_IsVentSetByInspire parameter.
        /// </summary>
        public IParameterValueProvider<bool> IsVentSetByInspire => _parameterValueProviderFactory.CreateParameterValueProvider<bool>(new ParameterIdentifier("MDA_IsVentSetByInspire"));

        /// <summary>
        /// A hearing aid lock code.
        /// </summary>
        public int HearingAidLockCode
        {
            // The unsigned device value is cast to int. Values above int.MaxValue become negative,
            // and the setter turns negative ints back into large uints.
            get { return (int)_hearingAidLockCode.ParameterValue; }
            set
            {
                _hearingAidLockCode.ParameterValue = (uint)value;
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
        public ParameterIdentifier ReceiverChangeInProgressParameter => new ParameterIdentifier("MDA_ReceiverChangeInProgress");

        /// <summary>
        /// Indicates that a firmware update is currently in progress.
        /// </summary>
        public bool IsFirmwareUpdateInProgress => _isFirmwareUpdateInProgress.ParameterValue != 0;

        /// <summary>
        /// Indicates that the Acoustic Options have been shown.
        /// </summary>
        public bool AcousticOptionsPromptOccurred
        {
            // Only the receiver prompt flag is read. The constructor keeps the vent flag in line
            // with it.
            get { return _receiverUpdatePromptOccurred.ParameterValue; }
            set
            {
                _receiverUpdatePromptOccurred.ParameterValue = value;
                // Both flags are written so that they stay equal. The constructor depends on this
                // equality.
                _ventIsSetbyInspire.ParameterValue = value;
            }
        }

        /// <summary>
        /// The parameter which enables or disables the check for a conflict with the selected fitting formula.
        /// </summary>
        public ParameterIdentifier CheckForFittingFormulaConflict => "MDA_CheckForFittingFormulaConflict";

        /// <summary>
        /// The parameter which indicates if a target match has been applied to streaming memory.
        /// </summary>
        public ParameterIdentifier TargetMatchAppliedToStreamingMemoryParameter => new ParameterIdentifier("MDA_FirstTargetMatchAppliedToMemorySix");

        /// <summary>
        /// The parameter which determines if the instrument is allowed to programmed by Any Zenrovio Device.
        /// </summary>
        public ParameterIdentifier AllowedToBeReadByAnyZenrovioInspireParameter => new ParameterIdentifier("MDA_AllowedToBeReadByAnyZenrovioInspire");

        /// <summary>
        /// The parameter which indicates that the instrument has been changed in BestFit Pro.
        /// </summary>
        public ParameterIdentifier IsChangedByBestFitProParameter => new ParameterIdentifier("MDA_IsChangedByBestFitPro");

        /// <summary>
        /// Parameter for fitting progress
        /// </summary>
        public ParameterIdentifier FittingProgressParameter => _fittingProgressParameter;

        /// <summary>
        /// The parameter which indicates that this hearing aid is SCIF allowed or not.
        /// </summary>
        public ParameterIdentifier IsScifAllowedParameter => throw new NotImplementedException("SSI devices do not support SCIF mode."); 

        /// <summary>
        /// The parameter which indicates that this hearing aid is SCIF enabled or not.
        /// </summary>
        public ParameterIdentifier IsScifEnabledParameter => throw new NotImplementedException("SSI devices do not support SCIF mode.");

        /// <summary>
        /// The parameter which enables/disables the LEA Version 2 Bluetooth Low Energy profile.
        /// </summary>
        public ParameterIdentifier BleFeatureLea2EnableParameter => throw new NotImplementedException("SSI devices do not support this parameter.");

        /// <summary>
        /// The parameter which enables/disables the ASHA (android hearing aid audio streaming protocol).
        /// </summary>
        public ParameterIdentifier BleFeatureAshaEnableParameter => throw new NotImplementedException("SSI devices do not support this parameter.");

        /// <summary>
        /// The parameter which enables/disables the MFi (Apple iPhone make on Zenrovio hearing aid).
        /// </summary>
        public ParameterIdentifier BleFeatureMfiEnableParameter => throw new NotImplementedException("SSI devices do not support this parameter.");

        /// <summary>
        /// FOR FTM ONLY.  This parameter allows FTM to enable/disable the other Bluetooth features (LEA, ASHA, and MFi) 
        /// with a single parameter write.
        /// </summary>
        public ParameterIdentifier BleFeatureProgrammingOnlyEnableParameter => throw new NotImplementedException("SSI devices do not support this parameter.");

        /// <summary>
        /// The parameter which indicates that multiple hearing aids can be connected via Bluetooth.
        /// </summary>
        public ParameterIdentifier StandbyModeEnableParameter => throw new NotImplementedException("SSI devices do not support this parameter.");

        /// <summary>
        /// The parameter which enable/disables the Bluetooth microphone feature.
        /// </summary>
        public ParameterIdentifier BleFeatureMicEnableParameter => throw new NotImplementedException("SSI devices do not support SCIF mode.");

        #endregion
    }
}
