/*
 * Exposes the audiogram and patient parameters of a Piccolo device's manufacturer data area
 * through typed value providers built from the TeldeLia parameter definitions. Audiogram setters
 * write through SetParameterExplicitly, which raises a flag so that the change handler ignores the
 * notifications they cause. Changes that arrive any other way only mark the audiogram as dirty.
 * That mark becomes a single AudiogramParameterValueChanged event when the optional
 * deserialization notifier reports completion, and OnDependenciesResolved makes that subscription,
 * so without a resolved notifier the event is never raised. In audiogram-only mode the age group
 * and name providers are not created, and the members that use them throw.
 */
using System;
using System.Collections.Generic;
using PRINOZO.Common.ComponentFramework;
using PRINOZO.TeldeLia.Parameters;
using PRINOZO.VirtualFitting.Features.Framework.Serialization;
using PRINOZO.VirtualFitting.Features.Framework.ParameterValueProviders;
using ManufacturerDataArea = PRINOZO.TeldeLia.Parameters.ManufacturerDataArea;

namespace PRINOZO.VirtualFitting.Features.PatientInfo.Implementation
{
    public class PiccoloPatientInformationParameterAccessor : IPatientInformationParameterValueAccessor, IDependencyResolutionListener
    {
        /// <summary>
        /// Optional dependency filled in by the component framework. When it stays null, outside
        /// changes still set the dirty mark, but nothing ever reports it.
        /// </summary>
        [NeedsDependency(Required = false)]
        private readonly IDeserializationNotifier _deserializationNotifier;

        private readonly IParameterValueProvider<IReadOnlyList<int>> _airConductionThresholdLevelValues;
        private readonly IParameterValueProvider<IReadOnlyList<bool>> _airConductionThresholdNoResponseValues;
        private readonly IParameterValueProvider<IReadOnlyList<int>> _boneConductionThresholdLevelValues;
        private readonly IParameterValueProvider<IReadOnlyList<bool>> _boneConductionThresholdNoResponseValues;
        private readonly IParameterValueProvider<IReadOnlyList<int>> _uncomfortableLoudnessLevelValues;
        private readonly IParameterValueProvider<int> _airConductionThresholdSourceProvider;
        private readonly IParameterValueProvider<int> _boneConductionThresholdSourceProvider;
        private readonly IParameterValueProvider<int> _uncomfortableLoudnessSourceProvider;
        private readonly IParameterValueProvider<int> _patientAgeGroupProvider;
        private readonly IParameterValueProvider<string> _patientNameProvider;

        /// <summary>
        /// Fixed at construction. When it is true the age group and name providers are null, and
        /// the members that read them throw instead.
        /// </summary>
        private readonly bool _onlyIncludeAudiogramMembers;

        /// <summary>
        /// True only while one of this class's audiogram setters is assigning a provider value, so
        /// notifications raised during that assignment are not counted as outside changes.
        /// </summary>
        private bool _explicitSetInProcess;
        /// <summary>
        /// Pending-change mark: outside audiogram changes set it, and it is cleared once the event
        /// has been raised after deserialization completes.
        /// </summary>
        private bool _audiogramParameterValueChanged;

        public event EventHandler<EventArgs> AudiogramParameterValueChanged;

        public PiccoloPatientInformationParameterAccessor(IParameterValueProviderFactory parameterValueProviderFactory, bool onlyIncludeAudiogramMembers)
        {
            _airConductionThresholdLevelValues = parameterValueProviderFactory.CreateParameterValueProvider<IReadOnlyList<int>>(ManufacturerDataArea.Mda.AirConductionThresholds, ParameterPermission.ReadWrite);
            _boneConductionThresholdLevelValues = parameterValueProviderFactory.CreateParameterValueProvider<IReadOnlyList<int>>(ManufacturerDataArea.Mda.BoneConductionThresholds, ParameterPermission.ReadWrite);
            _uncomfortableLoudnessLevelValues = parameterValueProviderFactory.CreateParameterValueProvider<IReadOnlyList<int>>(ManufacturerDataArea.Mda.UncomfortableThresholds, ParameterPermission.ReadWrite);
            _airConductionThresholdNoResponseValues =
                parameterValueProviderFactory.CreateParameterValueProvider<IReadOnlyList<bool>>(
                    ManufacturerDataArea.Mda.AirConductionNoResponses, ParameterPermission.ReadWrite);
            _boneConductionThresholdNoResponseValues =
                parameterValueProviderFactory.CreateParameterValueProvider<IReadOnlyList<bool>>(
                    ManufacturerDataArea.Mda.BoneConductionNoResponses, ParameterPermission.ReadWrite);
            _airConductionThresholdSourceProvider = parameterValueProviderFactory.CreateParameterValueProvider<int>(ManufacturerDataArea.Mda.AudiogramAclSource, ParameterPermission.ReadWrite);
            _boneConductionThresholdSourceProvider = parameterValueProviderFactory.CreateParameterValueProvider<int>(ManufacturerDataArea.Mda.AudiogramBclSource, ParameterPermission.ReadWrite);
            _uncomfortableLoudnessSourceProvider = parameterValueProviderFactory.CreateParameterValueProvider<int>(ManufacturerDataArea.Mda.AudiogramUclSource, ParameterPermission.ReadWrite);

            // In audiogram-only mode the age group and name providers are left null. The guards in
            // their properties check the stored flag rather than testing for null.
            if (!onlyIncludeAudiogramMembers)
            {
                _patientAgeGroupProvider = parameterValueProviderFactory.CreateParameterValueProvider<int>(ManufacturerDataArea.Mda.PediatricGroup, ParameterPermission.ReadWrite);
                _patientNameProvider = parameterValueProviderFactory.CreateParameterValueProvider<string>(ManufacturerDataArea.Mda.PatientName, ParameterPermission.ReadWrite);
            }
            _onlyIncludeAudiogramMembers = onlyIncludeAudiogramMembers;
            // Subscribes only after every audiogram provider has been assigned, because
            // TrackWhenAudiogramChanges dereferences each of them.
            TrackWhenAudiogramChanges();
        }

        public IReadOnlyList<int> AirConductionThresholdLevelValues
        {
            get => _airConductionThresholdLevelValues.ParameterValue;
            // Writes through SetParameterExplicitly so that the change this assignment causes is
            // not reported as an outside change. The other audiogram setters below follow the same
            // pattern.
            set
            {
                SetParameterExplicitly(value, _airConductionThresholdLevelValues);
            }
        }

        public IReadOnlyList<int> BoneConductionThresholdLevelValues
        {
            get => _boneConductionThresholdLevelValues.ParameterValue;
            set
            {
                SetParameterExplicitly(value, _boneConductionThresholdLevelValues);
            }
        }

        public IReadOnlyList<int> UncomfortableLoudnessLevelValues
        {
            get => _uncomfortableLoudnessLevelValues.ParameterValue;
            set
            {
                SetParameterExplicitly(value, _uncomfortableLoudnessLevelValues);
            }
        }

        public IReadOnlyList<bool> AirConductionThresholdNoResponseLevelValues
        {
            get => _airConductionThresholdNoResponseValues.ParameterValue;
            set
            {
                SetParameterExplicitly(value, _airConductionThresholdNoResponseValues);
            }
        }

        public IReadOnlyList<bool> BoneConductionThresholdNoResponseLevelValues
        {
            get => _boneConductionThresholdNoResponseValues.ParameterValue;
            set
            {
                SetParameterExplicitly(value, _boneConductionThresholdNoResponseValues);
            }
        }

        public int AirConductionThresholdSourceValue
        {
            get => _airConductionThresholdSourceProvider.ParameterValue;
            set
            {
                SetParameterExplicitly(value, _airConductionThresholdSourceProvider);
            }
        }

        public int BoneConductionThresholdSourceValue
        {
            get => _boneConductionThresholdSourceProvider.ParameterValue;
            set
            {
                SetParameterExplicitly(value, _boneConductionThresholdSourceProvider);
            }
        }

        public int UncomfortableLoudnessLevelSourceValue
        {
            get => _uncomfortableLoudnessSourceProvider.ParameterValue;
            set
            {
                SetParameterExplicitly(value, _uncomfortableLoudnessSourceProvider);
            }
        }

        public int PatientAgeGroupValue
        {
            get
            {
                if (_onlyIncludeAudiogramMembers)
                {
                    // Throws instead of dereferencing the null provider. The message names the
                    // factory option that disabled these members.
                    throw new InvalidOperationException("You have created the PatientInformationFeatureFactory with onlyIncludeAudiogramMembers set to true.  You cannot access this property.");
                }
                return _patientAgeGroupProvider.ParameterValue;
            }
            set
            {
                if (_onlyIncludeAudiogramMembers)
                {
                    throw new InvalidOperationException("You have created the PatientInformationFeatureFactory with onlyIncludeAudiogramMembers set to true.  You cannot access this property.");
                }
                // Plain assignment: the age group provider is not among the tracked ones, so this
                // write never raises AudiogramParameterValueChanged.
                _patientAgeGroupProvider.ParameterValue = value;
            }
        }

        public string PatientNameValue
        {
            get
            {
                if (_onlyIncludeAudiogramMembers)
                {
                    throw new InvalidOperationException("You have created the PatientInformationFeatureFactory with onlyIncludeAudiogramMembers set to true.  You cannot access this property.");
                }
                return _patientNameProvider.ParameterValue;
            }
            set
            {
                if (_onlyIncludeAudiogramMembers)
                {
                    throw new InvalidOperationException("You have created the PatientInformationFeatureFactory with onlyIncludeAudiogramMembers set to true.  You cannot access this property.");
                }
                _patientNameProvider.ParameterValue = value;
            }
        }

        public bool IsInitialized
        {
            get
            {
                if (_onlyIncludeAudiogramMembers)
                {
                    throw new InvalidOperationException("You have created the PatientInformationFeatureFactory with onlyIncludeAudiogramMembers set to true.  You cannot access this property.");
                }
                // Readiness is judged from the age group provider alone, so this property is
                // unusable in audiogram-only mode even though the audiogram providers exist.
                return _patientAgeGroupProvider.IsInitialized;
            }
        }

        /// <summary>
        /// Attaches the deserialization handler once dependencies are resolved. If no notifier was
        /// supplied, nothing is attached and OnDeserializationCompleted never runs.
        /// </summary>
        public void OnDependenciesResolved()
        {
            if (_deserializationNotifier != null)
            {
                _deserializationNotifier.DeserializationCompleted += OnDeserializationCompleted;
            }
        }

        /// <summary>
        /// Sets the suppression flag around one provider assignment. The finally block clears it
        /// even when the provider throws, so a failed write cannot leave later outside changes
        /// ignored. Suppression covers only notifications raised during the assignment itself.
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
        /// Routes the levels and sources of air conduction, bone conduction and uncomfortable
        /// loudness, plus the air and bone no-response lists, to one handler. The age group and
        /// name providers are not included.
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
        /// Only records that something changed. The event itself is deferred, so several changes
        /// made before one deserialization completes produce one notification.
        /// </summary>
        private void AnyAudiogramParameterValueChanged(object sender, ParameterValueChangedEventArgs eventArgs)
        {
            if (!_explicitSetInProcess)
            {
                _audiogramParameterValueChanged = true;
            }
        }

        /// <summary>
        /// Raises the event with the notifier's sender and arguments rather than the provider's,
        /// then clears the mark. If a handler throws, the mark stays set and the event is raised
        /// again at the next completion.
        /// </summary>
        private void OnDeserializationCompleted(object sender, EventArgs eventArgs)
        {
            if (_audiogramParameterValueChanged)
            {
                AudiogramParameterValueChanged?.Invoke(sender, eventArgs);
                _audiogramParameterValueChanged = false;
            }
        }
    }
}
