using System;
using System.Collections.Generic;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.VirtualFitting.Features.Framework.ParameterValueProviders;

namespace PRINOZO.VirtualFitting.Features.GainAcclimation.Implementation
{
    /// <summary>
    /// Parameter provider for the gain acclimation feature which supports SSi devices.
    /// </summary>
    public class SsiGainAcclimationFeatureParameterProvider : IGainAcclimationFeatureParameterProvider
    {
        /// <summary>
        /// Backs StepTimeSpan and the target-match value; created once with read-write permission
        /// so the step time can be both read from and written to the device.
        /// </summary>
        private readonly IParameterValueProvider<int> _stepTimestamp;
        private readonly int _stepTimeWriteFrequencyInMinutes;

        /// <summary>
        /// Constructs a <see cref="SsiGainAcclimationFeatureParameterProvider"/>.
        /// </summary>
        /// <param name="parameterValueProviderFactory">To create provider to read/write step timestamp value.</param>
        /// <param name="stepTimeWriteFrequencyInMinutes">The interval in minutes at which the step time is written.</param>
        public SsiGainAcclimationFeatureParameterProvider(IParameterValueProviderFactory parameterValueProviderFactory, int stepTimeWriteFrequencyInMinutes)
        {
            // Uses the property getter, so the identifier must already be resolvable here;
            // StepTimestampParameterIdentifier builds a new identifier on every call and does not
            // depend on instance state.
            _stepTimestamp = parameterValueProviderFactory.CreateParameterValueProvider<int>(StepTimestampParameterIdentifier, ParameterPermission.ReadWrite);
            _stepTimeWriteFrequencyInMinutes = stepTimeWriteFrequencyInMinutes;
        }

        /// <summary>
        /// Gets the parameter identifier for step counter.
        /// </summary>
        public ParameterIdentifier StepCounterParameterIdentifier
        {
            get { return new ParameterIdentifier("AutoAcclimatizationStepCounter"); }
        }

        /// <summary>
        /// Gets the parameter identifier for step timestamp.
        /// </summary>
        public ParameterIdentifier StepTimestampParameterIdentifier
        {
            get { return new ParameterIdentifier("AutoAcclimatizationStepTimeStamp"); }
        }

        /// <inheritdoc cref="IGainAcclimationFeatureParameterProvider"/>
        public TimeSpan StepTimeSpan
        {
            // Conversion between the raw parameter and a TimeSpan is shared with the Piccolo
            // provider, so both platforms interpret the stored value in units of the same write
            // interval.
            get { return PiccoloGainAcclimationFeatureParameterProvider.GetTimeSpanFromStepTimeParameterValue(_stepTimestamp.ParameterValue, _stepTimeWriteFrequencyInMinutes); }
            // The shared conversion's result is narrowed to int because the step timestamp
            // parameter provider is typed as int.
            set { _stepTimestamp.ParameterValue = (int) PiccoloGainAcclimationFeatureParameterProvider.GetStepTimeParameterValueFromTimeSpan(value, _stepTimeWriteFrequencyInMinutes); }
        }

        /// <summary>
        /// Gets the parameter identifier for gain offset parameter.
        /// </summary>
        public ParameterIdentifier GainOffsetParameterIdentifier
        {
            get { return new ParameterIdentifier("AutoAcclimatizationAccumulatedGainOffset"); }
        }

        /// <summary>
        /// Gets the parameter identifiers for the flags vector.
        /// </summary>
        public IList<ParameterIdentifier> FlagsVectorStepParameterIdentifiers
        {
            get
            {
                // A new list is returned on each call, so callers may modify it without affecting
                // later calls; the order is step 1 to step 6.
                return new List<ParameterIdentifier>
                {
                    new ParameterIdentifier("AutoAcclimatizationFlagsVectorStep1"),
                    new ParameterIdentifier("AutoAcclimatizationFlagsVectorStep2"),
                    new ParameterIdentifier("AutoAcclimatizationFlagsVectorStep3"),
                    new ParameterIdentifier("AutoAcclimatizationFlagsVectorStep4"),
                    new ParameterIdentifier("AutoAcclimatizationFlagsVectorStep5"),
                    new ParameterIdentifier("AutoAcclimatizationFlagsVectorStep6")
                };
            }
        }

        /// <inheritdoc cref="IGainAcclimationFeatureParameterProvider"/>
        public object GetStepTimestampParameterValueForTargetMatch()
        {
            // Returns the raw parameter value, not the converted TimeSpan, so target matching
            // compares device units directly.
            return _stepTimestamp.ParameterValue;
        }

        public ParameterIdentifier StepDurationParameterIdentifier => new ParameterIdentifier("AutoAcclimatizationStepResolution");
    }
}
