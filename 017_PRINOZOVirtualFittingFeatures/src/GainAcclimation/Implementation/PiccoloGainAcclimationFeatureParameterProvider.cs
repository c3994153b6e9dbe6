/*
 * Supplies the device parameter identifiers used by automatic gain acclimation and converts the
 * stored step timestamp to and from a TimeSpan. The timestamp is kept as a count of
 * write-frequency units, so the conversions multiply or divide by the frequency in minutes. Each
 * identifier property builds a new identifier on every call.
 */
using System;
using System.Collections.Generic;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.VirtualFitting.Features.Framework.ParameterValueProviders;

namespace PRINOZO.VirtualFitting.Features.GainAcclimation.Implementation
{
    public class PiccoloGainAcclimationFeatureParameterProvider : IGainAcclimationFeatureParameterProvider
    {
        private readonly IParameterValueProvider<double> _stepTimestamp;
        private readonly int _stepTimeWriteFrequencyInMinutes;

        public PiccoloGainAcclimationFeatureParameterProvider(IParameterValueProviderFactory parameterValueProviderFactory, int stepTimeWriteFrequencyInMinutes)
        {
            // Built from the timestamp identifier property, so this value provider reads and
            // writes that parameter.
            _stepTimestamp = parameterValueProviderFactory.CreateParameterValueProvider<double>(StepTimestampParameterIdentifier);
            _stepTimeWriteFrequencyInMinutes = stepTimeWriteFrequencyInMinutes;
        }

        public ParameterIdentifier StepCounterParameterIdentifier { get { return new ParameterIdentifier("AutoAcclimatization", "AutoAcclimatizationStep"); } }

        public ParameterIdentifier StepTimestampParameterIdentifier { get { return new ParameterIdentifier("AutoAcclimatization", "AutoAcclimatizationStepTime"); } }

        public TimeSpan StepTimeSpan
        {
            get { return GetTimeSpanFromStepTimeParameterValue(_stepTimestamp.ParameterValue, _stepTimeWriteFrequencyInMinutes); }
            set { _stepTimestamp.ParameterValue = GetStepTimeParameterValueFromTimeSpan(value, _stepTimeWriteFrequencyInMinutes); }
        }

        /// <summary>
        /// Example: at 15 minutes per unit, a stored value of 8 gives 120 minutes, i.e. 2 hours.
        /// </summary>
        public static TimeSpan GetTimeSpanFromStepTimeParameterValue(double stepTimeParameterValue, int stepTimeWriteFrequencyInMinutes)
        {
            return TimeSpan.FromMinutes(stepTimeParameterValue*stepTimeWriteFrequencyInMinutes);
        }
        /// <summary>
        /// Example: 2 h 45 min at 15 minutes per unit gives 165 / 15 = 11; spans that are not whole
        /// multiples give fractional values.
        /// </summary>
        public static double GetStepTimeParameterValueFromTimeSpan(TimeSpan timeSpan, int stepTimeWriteFrequencyInMinutes)
        {
            return timeSpan.TotalMinutes/stepTimeWriteFrequencyInMinutes;
        }

        public ParameterIdentifier GainOffsetParameterIdentifier
        {
            get
            {
                return new ParameterIdentifier("AutoAcclimatization", "AutoAcclimatizationAccumulatedGainOffset");
            }
        }

        /// <summary>
        /// Six identifiers, one per acclimation step, returned as a new list on each call.
        /// </summary>
        public IList<ParameterIdentifier> FlagsVectorStepParameterIdentifiers
        {
            get
            {
                return new List<ParameterIdentifier>
                           {
                               new ParameterIdentifier("MemoryGlobal", "AutoAcclimatizationFlagsVectorStep1"),
                               new ParameterIdentifier("MemoryGlobal", "AutoAcclimatizationFlagsVectorStep2"),
                               new ParameterIdentifier("MemoryGlobal", "AutoAcclimatizationFlagsVectorStep3"),
                               new ParameterIdentifier("MemoryGlobal", "AutoAcclimatizationFlagsVectorStep4"),
                               new ParameterIdentifier("MemoryGlobal", "AutoAcclimatizationFlagsVectorStep5"),
                               new ParameterIdentifier("MemoryGlobal", "AutoAcclimatizationFlagsVectorStep6"),
                           };
            }
        }

        public ParameterIdentifier StepDurationParameterIdentifier
        {
            get { return new ParameterIdentifier("MemoryGlobal", "AutoAcclimatizationStepDuration"); }
        }

        /// <summary>
        /// Returns the raw stored value in write-frequency units, not the converted TimeSpan.
        /// </summary>
        public object GetStepTimestampParameterValueForTargetMatch()
        {
            return _stepTimestamp.ParameterValue;
        }
    }
}
