/*
 * Reads and writes acclimation state through parameter value providers: a step counter, a list of
 * per-channel gain offsets and per-step flag vectors. The constructor creates every provider once,
 * from identifiers that the feature parameter provider supplies. The step time span and the step
 * duration identifier pass straight through to that provider. Both setters compare the new array's
 * length with the list already stored, so a value must exist before it can be replaced.
 * SerializeForTargetMatch gathers the counter, the timestamp, the offsets and each flag vector
 * into one ReadOnlyModeledInstrumentValues, keyed by their identifiers.
 */
namespace PRINOZO.VirtualFitting.Features.GainAcclimation.Implementation
{
    using PRINOZO.Common.ComponentFramework.Data;
    using PRINOZO.Common.Extensions.System;
    using PRINOZO.VirtualFitting.Features.Framework.ParameterValueProviders;
    using System;
    using System.Collections.Generic;

    public class AutoAcclimationParameterAccess : IAutoAcclimationParameterAccess, IGainAcclimationSerialization
    {
        private IParameterValueProvider<int> _stepCounterPvp;
        private IParameterValueProvider<IList<double>> _gainOffsetPvp;
        /// <summary>
        /// Indexed by vector (step) index; each provider's value holds one bool per channel.
        /// </summary>
        private IParameterValueProvider<IList<bool>>[] _flagsVectorStepPvps;

        /// <summary>
        /// The identifiers are kept so that SerializeForTargetMatch can key each value it adds.
        /// </summary>
        private readonly ParameterIdentifier _stepCounterParameterIdentifier;
        private readonly ParameterIdentifier _stepTimeStampParameterIdentifier;
        private readonly ParameterIdentifier _gainOffsetParameterIdentifier;
        private readonly IList<ParameterIdentifier> _flagVectorStepsParameterIdentifiers;
        private readonly IGainAcclimationFeatureParameterProvider _gainAcclimationFeatureParameterProvider;

        public AutoAcclimationParameterAccess(IParameterValueProviderFactory parameterValueProviderFactory, IGainAcclimationFeatureParameterProvider gainAcclimationFeatureParameterProvider)
        {
            // The factory is checked but not stored, because it is needed only while the providers
            // are built here.
            parameterValueProviderFactory.ThrowIfNull(nameof(parameterValueProviderFactory));
            _gainAcclimationFeatureParameterProvider = gainAcclimationFeatureParameterProvider.ThrowIfNull(nameof(gainAcclimationFeatureParameterProvider));

            // Set Parameter identifiers
            _stepCounterParameterIdentifier = gainAcclimationFeatureParameterProvider.StepCounterParameterIdentifier;
            _stepTimeStampParameterIdentifier = gainAcclimationFeatureParameterProvider.StepTimestampParameterIdentifier;
            _gainOffsetParameterIdentifier = gainAcclimationFeatureParameterProvider.GainOffsetParameterIdentifier;
            _flagVectorStepsParameterIdentifiers = gainAcclimationFeatureParameterProvider.FlagsVectorStepParameterIdentifiers;

            // Setup parameter value providers
            _stepCounterPvp = parameterValueProviderFactory.CreateParameterValueProvider<int>(_stepCounterParameterIdentifier, ParameterPermission.ReadWrite);
            _gainOffsetPvp = parameterValueProviderFactory.CreateParameterValueProvider<IList<double>>(_gainOffsetParameterIdentifier, ParameterPermission.ReadWrite);

            // The array always has six slots, and NumberOfSupportedSteps reports that length; the
            // loop fills slots from index 0 in the order of the identifier list.
            _flagsVectorStepPvps = new IParameterValueProvider<IList<bool>>[6];
            for (int i = 0; i < _flagVectorStepsParameterIdentifiers.Count; i++)
            {
                _flagsVectorStepPvps[i] = parameterValueProviderFactory.CreateParameterValueProvider<IList<bool>>(_flagVectorStepsParameterIdentifiers[i], ParameterPermission.ReadWrite);
            }
        }

        /// <summary>
        /// Reads and writes the stored parameter directly, with no range check on the counter.
        /// </summary>
        public int StepCounter
        {
            get => _stepCounterPvp.ParameterValue;
            set => _stepCounterPvp.ParameterValue = value;
        }

        /// <summary>
        /// Nothing is kept here; both get and set go to the feature parameter provider.
        /// </summary>
        public TimeSpan StepTimeSpan
        {
            get => _gainAcclimationFeatureParameterProvider.StepTimeSpan;
            set => _gainAcclimationFeatureParameterProvider.StepTimeSpan = value;
        }

        /// <summary>
        /// Rejects a null or empty array, then requires the same length as the stored list. For
        /// example, with four offsets stored only a four-element array is accepted, and it replaces
        /// the whole list in one assignment.
        /// </summary>
        public void SetGainOffsets(double[] value)
        {
            value.ThrowIfNullOrEmpty(nameof(value));
            if (value.Length != _gainOffsetPvp.ParameterValue.Count)
            {
                throw new ArgumentException(FormattableString.Invariant($"The {nameof(value)} array must have a length of {_gainOffsetPvp.ParameterValue.Count}."));
            }

            _gainOffsetPvp.ParameterValue = value;
        }

        /// <summary>
        /// The channel index is not checked here, so an out-of-range index fails inside the list's
        /// indexer.
        /// </summary>
        public double GetGainOffset(int channelIndex)
        {
            return _gainOffsetPvp.ParameterValue[channelIndex];
        }

        /// <summary>
        /// The vector index must lie between 0 and 5 inclusive; the channel index is passed to the
        /// list unchecked.
        /// </summary>
        public bool GetVectorFlag(int vectorIndex, int channelIndex)
        {
            vectorIndex.ThrowIfOutOfBounds(nameof(vectorIndex), 0, _flagsVectorStepPvps.Length - 1);
            return _flagsVectorStepPvps[vectorIndex].ParameterValue[channelIndex];
        }

        /// <summary>
        /// Applies the same 0 to 5 vector check, then the same length rule as SetGainOffsets, so a
        /// flag vector is always replaced whole.
        /// </summary>
        public void SetVectorFlag(int vectorIndex, bool[] value)
        {
            vectorIndex.ThrowIfOutOfBounds(nameof(vectorIndex), 0, _flagsVectorStepPvps.Length - 1);

            if (value.Length != _flagsVectorStepPvps[vectorIndex].ParameterValue.Count)
            {
                throw new ArgumentException(FormattableString.Invariant($"The {nameof(value)} array must have a length of {_flagsVectorStepPvps[vectorIndex].ParameterValue.Count}."));
            }

            _flagsVectorStepPvps[vectorIndex].ParameterValue = value;
        }

        public int NumberOfSupportedSteps => _flagsVectorStepPvps.Length;
        public ParameterIdentifier StepDurationParameterIdentifier => _gainAcclimationFeatureParameterProvider.StepDurationParameterIdentifier;

        /// <summary>
        /// The timestamp is not read from a value provider here; it comes from the feature
        /// parameter provider's value meant for target matching. Flag vectors are added in vector
        /// index order.
        /// </summary>
        public ReadOnlyModeledInstrumentValues SerializeForTargetMatch()
        {
            var instrumentValues = new ReadOnlyModeledInstrumentValues();
            instrumentValues.Add(_stepCounterParameterIdentifier, _stepCounterPvp.ParameterValue);
            instrumentValues.Add(_stepTimeStampParameterIdentifier, _gainAcclimationFeatureParameterProvider.GetStepTimestampParameterValueForTargetMatch());
            instrumentValues.Add(_gainOffsetParameterIdentifier, _gainOffsetPvp.ParameterValue);
            for (int i = 0; i < _flagsVectorStepPvps.Length; i++)
            {
                instrumentValues.Add(_flagVectorStepsParameterIdentifiers[i], _flagsVectorStepPvps[i].ParameterValue);
            }

            return instrumentValues;
        }
    }
}
