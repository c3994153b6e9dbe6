/*
 * Exposes the same patient information interface for non-Piccolo devices, addressing each
 * manufacturer data area parameter by a string ParameterIdentifier and storing numeric values as
 * uint. Getters and setters convert between the uint storage and the int values of the interface.
 * Unlike the Piccolo accessor, there is no audiogram-only mode and no deserialization batching.
 * Any audiogram provider change not caused by this class's own setters raises
 * AudiogramParameterValueChanged at once, with one event per changed provider.
 */
using System;
using System.Collections.Generic;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Common.Extensions.System;
using PRINOZO.VirtualFitting.Features.Framework.ParameterValueProviders;

namespace PRINOZO.VirtualFitting.Features.PatientInfo.Implementation
{
    public class SSIPatientInformationParameterAccessor : IPatientInformationParameterValueAccessor
    {
        private readonly IParameterValueProvider<IReadOnlyList<uint>> _airConductionThresholdLevelValues;
        private readonly IParameterValueProvider<IReadOnlyList<bool>> _airConductionThresholdNoResponseValues;
        private readonly IParameterValueProvider<IReadOnlyList<uint>> _boneConductionThresholdLevelValues;
        private readonly IParameterValueProvider<IReadOnlyList<bool>> _boneConductionThresholdNoResponseValues;
        private readonly IParameterValueProvider<IReadOnlyList<uint>> _uncomfortableLoudnessLevelValues;
        private readonly IParameterValueProvider<uint> _airConductionThresholdSourceProvider;
        private readonly IParameterValueProvider<uint> _boneConductionThresholdSourceProvider;
        private readonly IParameterValueProvider<uint> _uncomfortableLoudnessSourceProvider;
        private readonly IParameterValueProvider<uint> _patientAgeGroupProvider;
        private readonly IParameterValueProvider<string> _patientNameProvider;

        /// <summary>
        /// True only while SetParameterExplicitly is assigning a provider value. It keeps changes
        /// made through this class's audiogram setters from raising the event.
        /// </summary>
        private bool _explicitSetInProcess;

        public event EventHandler<EventArgs> AudiogramParameterValueChanged;

        /// <summary>
        /// isLegacyMda only changes which identifier backs the air conduction source. Every other
        /// identifier is the same in both layouts.
        /// </summary>
        public SSIPatientInformationParameterAccessor(IParameterValueProviderFactory parameterValueProviderFactory, bool isLegacyMda)
        {
            var airConductionThresholdsParameterIdentifier = new ParameterIdentifier("MDA_AirConductionThresholds");
            var airConductionThresholdPointTypesParameterIdentifier = new ParameterIdentifier("MDA_AirConductionThresholdPointTypes");
            var boneConductionThresholdsParameterIdentifier = new ParameterIdentifier("MDA_BoneConductionThresholds");
            var boneConductionThresholdPointTypesParameterIdentifier = new ParameterIdentifier("MDA_BoneConductionThresholdPointTypes");
            var uncomfortableLoudnessLevelsParameterIdentifier = new ParameterIdentifier("MDA_UncomfortableLoudnessLevels");
            _airConductionThresholdLevelValues = parameterValueProviderFactory.CreateParameterValueProvider<IReadOnlyList<uint>>(
                airConductionThresholdsParameterIdentifier, ParameterPermission.ReadWrite);
            _boneConductionThresholdLevelValues = parameterValueProviderFactory.CreateParameterValueProvider<IReadOnlyList<uint>>(
                boneConductionThresholdsParameterIdentifier, ParameterPermission.ReadWrite);
            _uncomfortableLoudnessLevelValues = parameterValueProviderFactory.CreateParameterValueProvider<IReadOnlyList<uint>>(
                uncomfortableLoudnessLevelsParameterIdentifier, ParameterPermission.ReadWrite);
            _airConductionThresholdNoResponseValues =
                parameterValueProviderFactory.CreateParameterValueProvider<IReadOnlyList<bool>>(
                    airConductionThresholdPointTypesParameterIdentifier, ParameterPermission.ReadWrite);
            _boneConductionThresholdNoResponseValues =
                parameterValueProviderFactory.CreateParameterValueProvider<IReadOnlyList<bool>>(
                    boneConductionThresholdPointTypesParameterIdentifier, ParameterPermission.ReadWrite);

            // The factory passes true for fewer than 24 firmware channels. A 16-channel
            // configuration therefore reads the air conduction source from
            // MDA_AudiogramThresholdSource, and a 24-channel one reads it from
            // MDA_AirConductionThresholdSource.
            var airConductionThresholdSourceParameterIdentifier = isLegacyMda 
                ? new ParameterIdentifier("MDA_AudiogramThresholdSource")
                : new ParameterIdentifier("MDA_AirConductionThresholdSource");

            var boneConductionThresholdSourceParameterIdentifier = new ParameterIdentifier("MDA_BoneConductionThresholdSource");
            var uncomfortableLoudnessLevelSourceParameterIdentifier = new ParameterIdentifier("MDA_UncomfortableLoudnessLevelSource");

            _airConductionThresholdSourceProvider = parameterValueProviderFactory.CreateParameterValueProvider<uint>(
                airConductionThresholdSourceParameterIdentifier, ParameterPermission.ReadWrite);
            _boneConductionThresholdSourceProvider = parameterValueProviderFactory.CreateParameterValueProvider<uint>(
                boneConductionThresholdSourceParameterIdentifier, ParameterPermission.ReadWrite);
            _uncomfortableLoudnessSourceProvider = parameterValueProviderFactory.CreateParameterValueProvider<uint>(
                uncomfortableLoudnessLevelSourceParameterIdentifier, ParameterPermission.ReadWrite);

            // The age group and name providers are always created here, so unlike in the Piccolo
            // accessor, these members never throw for a missing provider.
            var pediatricGroupParameterIdentifier = new ParameterIdentifier("MDA_PediatricGroup");
            var patientNameParameterIdentifier = new ParameterIdentifier("MDA_PatientName");
            _patientAgeGroupProvider = parameterValueProviderFactory.CreateParameterValueProvider<uint>(pediatricGroupParameterIdentifier, ParameterPermission.ReadWrite);
            _patientNameProvider = parameterValueProviderFactory.CreateParameterValueProvider<string>(patientNameParameterIdentifier, ParameterPermission.ReadWrite);
            // Called last, after all the audiogram providers exist, because it dereferences each
            // of them.
            TrackWhenAudiogramChanges();
        }

        public IReadOnlyList<int> AirConductionThresholdLevelValues
        {
            // Each read converts the stored uint list to int elements through
            // ConvertToTypedEnumerable and wraps it as a read-only list, so callers see the
            // interface type rather than the stored one.
            get => _airConductionThresholdLevelValues.ParameterValue.ConvertToTypedEnumerable<int>().AsReadOnlyList();
            // Converts the int list back to uint elements before writing. The write goes through
            // SetParameterExplicitly, so it raises no AudiogramParameterValueChanged event.
            set => SetParameterExplicitly(value.ConvertToTypedEnumerable<uint>().AsReadOnlyList(), _airConductionThresholdLevelValues);
        }

        public IReadOnlyList<int> BoneConductionThresholdLevelValues
        {
            get => _boneConductionThresholdLevelValues.ParameterValue.ConvertToTypedEnumerable<int>().AsReadOnlyList();
            set => SetParameterExplicitly(value.ConvertToTypedEnumerable<uint>().AsReadOnlyList(), _boneConductionThresholdLevelValues);
        }

        public IReadOnlyList<int> UncomfortableLoudnessLevelValues
        {
            get => _uncomfortableLoudnessLevelValues.ParameterValue.ConvertToTypedEnumerable<int>().AsReadOnlyList();
            set => SetParameterExplicitly(value.ConvertToTypedEnumerable<uint>().AsReadOnlyList(), _uncomfortableLoudnessLevelValues);
        }

        public IReadOnlyList<bool> AirConductionThresholdNoResponseLevelValues
        {
            // The no-response lists are already bool, but they go through the same conversion path
            // as the level lists.
            get => _airConductionThresholdNoResponseValues.ParameterValue.ConvertToTypedEnumerable<bool>().AsReadOnlyList();
            set => SetParameterExplicitly(value.ConvertToTypedEnumerable<bool>().AsReadOnlyList(), _airConductionThresholdNoResponseValues);
        }

        public IReadOnlyList<bool> BoneConductionThresholdNoResponseLevelValues
        {
            get => _boneConductionThresholdNoResponseValues.ParameterValue.ConvertToTypedEnumerable<bool>().AsReadOnlyList();
            set => SetParameterExplicitly(value.ConvertToTypedEnumerable<bool>().AsReadOnlyList(), _boneConductionThresholdNoResponseValues);
        }

        public int AirConductionThresholdSourceValue
        {
            // In the default unchecked context, these plain casts wrap rather than fail: a stored
            // value above int.MaxValue reads back negative, and setting -1 stores 4294967295.
            get => (int)_airConductionThresholdSourceProvider.ParameterValue;
            set => SetParameterExplicitly((uint)value, _airConductionThresholdSourceProvider);
        }

        public int BoneConductionThresholdSourceValue
        {
            get => (int)_boneConductionThresholdSourceProvider.ParameterValue;
            set => SetParameterExplicitly((uint)value, _boneConductionThresholdSourceProvider);
        }

        public int UncomfortableLoudnessLevelSourceValue
        {
            get => (int)_uncomfortableLoudnessSourceProvider.ParameterValue;
            set => SetParameterExplicitly((uint)value, _uncomfortableLoudnessSourceProvider);
        }

        public int PatientAgeGroupValue
        {
            get => (int)_patientAgeGroupProvider.ParameterValue;
            // Written directly rather than through SetParameterExplicitly. The age group provider
            // is not tracked, so no event results.
            set => _patientAgeGroupProvider.ParameterValue = (uint)value;
        }

        public string PatientNameValue
        {
            get => _patientNameProvider.ParameterValue;
            set => _patientNameProvider.ParameterValue = value;
        }

        /// <summary>
        /// Readiness is taken from the age group provider alone, and the other providers are not
        /// consulted.
        /// </summary>
        public bool IsInitialized => _patientAgeGroupProvider.IsInitialized;

        /// <summary>
        /// The finally block clears the flag even if the provider throws, so a failed write does
        /// not suppress later outside changes. Only notifications raised during the assignment
        /// itself are suppressed.
        /// </summary>
        private void SetParameterExplicitly<T>(T value, IParameterValueProvider<T> pvp)
        {
            _explicitSetInProcess = true;
            try
            {
                pvp.ParameterValue = value;
            }
            finally
            {
                _explicitSetInProcess = false;
            }
        }

        /// <summary>
        /// Subscribes the levels and sources of air conduction, bone conduction and uncomfortable
        /// loudness, plus the air and bone no-response lists, to one handler. Age group and name
        /// are left out.
        /// </summary>
        private void TrackWhenAudiogramChanges()
        {
            _airConductionThresholdLevelValues.ParameterValueChanged += AnyAudiogramParameterValueChanged;
            _airConductionThresholdNoResponseValues.ParameterValueChanged += AnyAudiogramParameterValueChanged;
            _airConductionThresholdSourceProvider.ParameterValueChanged += AnyAudiogramParameterValueChanged;
            _boneConductionThresholdLevelValues.ParameterValueChanged += AnyAudiogramParameterValueChanged;
            _boneConductionThresholdNoResponseValues.ParameterValueChanged += AnyAudiogramParameterValueChanged;
            _boneConductionThresholdSourceProvider.ParameterValueChanged += AnyAudiogramParameterValueChanged;
            _uncomfortableLoudnessLevelValues.ParameterValueChanged += AnyAudiogramParameterValueChanged;
            _uncomfortableLoudnessSourceProvider.ParameterValueChanged += AnyAudiogramParameterValueChanged;
        }

        /// <summary>
        /// Raises the public event inside the provider's own notification, passing on the
        /// provider's sender and ParameterValueChangedEventArgs unchanged. Setting three audiogram
        /// parameters from outside therefore yields three separate events.
        /// </summary>
        private void AnyAudiogramParameterValueChanged(object sender, ParameterValueChangedEventArgs eventArgs)
        {
            if (!_explicitSetInProcess)
            {
                AudiogramParameterValueChanged?.Invoke(sender, eventArgs);
            }
        }
    }
}
