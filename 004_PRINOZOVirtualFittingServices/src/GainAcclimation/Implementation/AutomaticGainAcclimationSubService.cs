/*
 * Recomputes the automatic gain acclimation step and initial-offset parameters of the feature
 * whenever its enabled flag, starting level, duration or synced time parameters change. The
 * constructor subscribes to the feature's events, while the injected deserialization notifier is
 * hooked only in OnDependenciesResolved. Until that notifier first reports completion, and while
 * the feature is resetting, the position handlers do nothing. Each recalculation maps the starting
 * level to an experience level and asks the change calculator for a per-channel offset in 2 dB
 * units. It then writes per-step increment vectors and initial gain offsets and fires one
 * model-changed notification, all inside a suppression transaction. A separate method models the
 * response with the feature's reduction flag switched off for the length of that call.
 */
using System;
using System.Collections.Generic;
using PRINOZO.Common.ComponentFramework;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Common.EAModel.Inputs;
using PRINOZO.Common.Extensions.System;
using PRINOZO.TeldeLia.Definition.ProductStructures;
using PRINOZO.VirtualFitting.ComponentFramework.Data;
using PRINOZO.VirtualFitting.Features.Framework.Adjustments;
using PRINOZO.VirtualFitting.Features.Framework.EventSuppression;
using PRINOZO.VirtualFitting.Features.Framework.Serialization;
using PRINOZO.VirtualFitting.Features.GainAcclimation;
using PRINOZO.VirtualFitting.Services.RealEarModeling.ModeledOutput;

namespace PRINOZO.VirtualFitting.Services.GainAcclimation.Implementation
{
    /// <summary>
    /// Provides implementation for Automatic Gain Acclimation sub service.
    /// </summary>
    public class AutomaticGainAcclimationSubService : IAutomaticGainAcclimationSubService, IDependencyResolutionListener
    {
        #region Dependencies

        /// <summary>
        /// Filled by dependency injection after construction, so it can still be null when
        /// GetModeledResponseWithoutAcclimationReduction runs.
        /// </summary>
        [NeedsDependency]
        private readonly IModelingResponseService _modelingResponseService;

        [NeedsDependency]
        private readonly IModelChangedEventSuppressor _modelChangedEventSuppressor;

        [NeedsDependency]
        private readonly IDeserializationNotifier _deserializationNotifier;

        /// <summary>
        /// Unlike the injected fields above, this one is set in the constructor.
        /// </summary>
        [SubMembersNeedDependencies]
        private readonly IGainAcclimationChangeCalculator _gainChangeCalculator;

        #endregion

        #region Private Variables

        private readonly IAutomaticGainAcclimationServiceAccess _automaticGainAcclimationFeature;
        private readonly IAutomaticGainAcclimationStepIncrementSchedule _stepIncrementSchedule;
        private readonly IChannelConfiguration _channelConfiguration;
        /// <summary>
        /// Set on the first completed deserialization and never cleared; the three position
        /// handlers do nothing while it is false.
        /// </summary>
        private bool _hasDeserializationBeenCompletedAtLeastOnce;

        #endregion

        #region Ctor

        /// <summary>
        /// Ctor.
        /// </summary>
        /// <param name="automaticGainAcclimationSubFeature">The Automatic Gain Acclimation Feature.</param>
        /// <param name="gainChangePositionCalculator">Gain Change Position Calculator.</param>
        /// <param name="stepIncrementSchedule">The StepIncrement Schedule.</param>
        /// <param name="channelConfiguration">TheChannelConfiguration instance.</param>
        public AutomaticGainAcclimationSubService(IAutomaticGainAcclimationServiceAccess automaticGainAcclimationSubFeature,
                                                  IGainAcclimationChangeCalculator gainChangePositionCalculator,
                                                  IAutomaticGainAcclimationStepIncrementSchedule stepIncrementSchedule,
                                                  IChannelConfiguration channelConfiguration)
        {
            _automaticGainAcclimationFeature = automaticGainAcclimationSubFeature.ThrowIfNull("automaticGainAcclimationSubFeature");
            _gainChangeCalculator = gainChangePositionCalculator.ThrowIfNull("gainChangePositionCalculator");
            _stepIncrementSchedule = stepIncrementSchedule.ThrowIfNull("stepIncrementSchedule");
            _channelConfiguration = channelConfiguration.ThrowIfNull("channelConfiguration");

            // Subscribed once here; every later change reaches the handlers, which apply their own
            // filters.
            _automaticGainAcclimationFeature.IsEnabled.PositionChanged += IsEnabled_PositionChanged;
            _automaticGainAcclimationFeature.StartingLevel.PositionChanged += StartingLevel_PositionChanged;
            _automaticGainAcclimationFeature.Duration.PositionChanged += Duration_PositionChanged;
            // Synced time parameters are not filtered by the deserialization flag or IsResetting
            // and always trigger a recalculation.
            _automaticGainAcclimationFeature.TimeParametersSyncedFromOtherSide += _automaticGainAcclimationFeature_TimeParametersSyncedFromOtherSide;
        }

        #endregion

        #region Public Methods

        /// <inheritdoc />
        public void OnDependenciesResolved()
        {
            // The notifier is an injected field, so it is still unset in the constructor and the
            // subscription has to wait until this callback.
            _deserializationNotifier.DeserializationCompleted += OnDeserializationCompleted;
        }

        /// <inheritdoc />
        public IReadOnlyDictionary<int, Spectrum> GetModeledResponseWithoutAcclimationReduction(int presetIndex, IReadOnlyList<int> inputLevels, CouplerMode couplerMode, LevelUnit levelUnit, InputStimulusType inputStimulusType)
        {
            // Without a modeling service there is nothing to compute, and callers receive null
            // rather than an exception.
            if (_modelingResponseService == null)
            {
                return null;
            }

            IReadOnlyDictionary<int, Spectrum> response = null;

            try
            {
                // Switched off only around the modeling call, so the response comes back without
                // the acclimation reduction.
                _automaticGainAcclimationFeature.GainAcclimationReductionAppliedInModeling = false;
                response = _modelingResponseService.GetModeledResponse(presetIndex, inputLevels, couplerMode, levelUnit, inputStimulusType, false);
            }
            finally
            {
                // The finally block sets the flag back to true even if modeling throws; it is
                // always true afterwards, not restored to its earlier value.
                _automaticGainAcclimationFeature.GainAcclimationReductionAppliedInModeling = true;
            }

            return response;
        }

        #endregion

        #region Private Methods

        private void OnDeserializationCompleted(object sender, EventArgs e)
        {
            _hasDeserializationBeenCompletedAtLeastOnce = true;

            // Unsubscribing makes the handler one-shot, since later deserializations have no
            // further effect on the flag.
            _deserializationNotifier.DeserializationCompleted -= OnDeserializationCompleted;
        }

        private void Duration_PositionChanged(object sender, PositionChangedEventArgs<AcclimationDuration> args)
        {
            // Position changes made before the first completed deserialization, or while the
            // feature resets, cause no recalculation.
            if (!_hasDeserializationBeenCompletedAtLeastOnce || _automaticGainAcclimationFeature.IsResetting)
            {
                return;
            }

            CalculateAndSetAutoAcclimationParameters();
        }

        private void StartingLevel_PositionChanged(object sender, PositionChangedEventArgs<int> args)
        {
            if (!_hasDeserializationBeenCompletedAtLeastOnce || _automaticGainAcclimationFeature.IsResetting)
            {
                return;
            }

            CalculateAndSetAutoAcclimationParameters();
        }

        private void IsEnabled_PositionChanged(object sender, PositionChangedEventArgs<bool> args)
        {
            if (!_hasDeserializationBeenCompletedAtLeastOnce || _automaticGainAcclimationFeature.IsResetting)
            {
                return;
            }

            // Enabling recalculates every parameter, while disabling leaves the stored parameters
            // as they are and only raises model-changed.
            if (_automaticGainAcclimationFeature.IsEnabled.Position)
            {
                CalculateAndSetAutoAcclimationParameters();
            }
            else
            {
                _automaticGainAcclimationFeature.FireModelChanged();
            }
        }

        private void _automaticGainAcclimationFeature_TimeParametersSyncedFromOtherSide(object sender, EventArgs e)
        {
            CalculateAndSetAutoAcclimationParameters();
        }

        private void CalculateAndSetAutoAcclimationParameters()
        {
            // Every parameter write below happens inside one suppression transaction, which the
            // using block closes even if a step throws.
            using (_modelChangedEventSuppressor.BeginTransaction())
            {
                // The change is measured from Experienced to the level picked by the starting
                // position. For example, position 1 gives Novice, and a channel offset of -3 (2 dB
                // units) becomes 6 dB below.
                var offset = _gainChangeCalculator.GetTwoDecibelGranularityPositionChangeSpectrum(GainExperience.Experienced,
                    GetGainExperience(_automaticGainAcclimationFeature.StartingLevel.Position));

                var offsetGainValues = new List<double>();

                foreach (double value in offset.Values)
                {
                    // Converts 2 dB units back to dB and flips the sign so that a reduction is a
                    // positive number: -3 becomes 6, -7 becomes 14 and is clamped to 12, and +1
                    // becomes -2 and is clamped to 0.
                    var calculatedGain = value * 2;
                    calculatedGain = -calculatedGain;

                    if (calculatedGain > 12)
                    {
                        calculatedGain = 12;
                    }
                    else if (calculatedGain < 0)
                    {
                        calculatedGain = 0;
                    }

                    offsetGainValues.Add(calculatedGain);
                }

                // Writes one bool per firmware channel for each step. offsetGainValues needs at
                // least MecoFirmwareChannelCount entries, or the indexing throws.
                for (var stepIndex = 0; stepIndex < _automaticGainAcclimationFeature.StepParameterCount; stepIndex++)
                {
                    var incrementStates = new bool[_channelConfiguration.MecoFirmwareChannelCount];

                    for (int channel = 0; channel < _channelConfiguration.MecoFirmwareChannelCount; channel++)
                    {
                        // The values are whole numbers after the doubling and clamping, so the int
                        // cast loses nothing.
                        bool incrementGain = _stepIncrementSchedule.IncrementGainAtStep((int) offsetGainValues[channel], stepIndex);
                        incrementStates[channel] = incrementGain;
                    }

                    _automaticGainAcclimationFeature.SetVectorStepParameterValue(stepIndex, incrementStates);
                }

                //Set Initial Gain Offset Parameters

                for (int channel = 0; channel < _channelConfiguration.MecoFirmwareChannelCount; channel++)
                {
                    // Starts each channel from its full reduction and takes off 2 dB for each step
                    // already counted by StepCounter on which the schedule increments that
                    // channel.
                    int toSubtract = 0;

                    for (int stepIndex = 0; stepIndex < _automaticGainAcclimationFeature.StepCounter; stepIndex++)
                    {
                        // Example: reduction 6, increments at steps 0 and 2, StepCounter 3:
                        // toSubtract ends at -4 and the initial offset is 2.
                        toSubtract -= _stepIncrementSchedule.IncrementGainAtStep((int) offsetGainValues[channel], stepIndex) ? 2 : 0;
                    }

                    offsetGainValues[channel] += toSubtract;
                }

                // Stores the remaining per-channel reductions, which are already lowered by the
                // steps that have passed.
                _automaticGainAcclimationFeature.SetGainOffsetParameterValue(offsetGainValues.ToArray());

                //Fire Parameters Updated on the root feature.
                _automaticGainAcclimationFeature.FireModelChanged();
            }
        }

        /// <summary>
        /// Only positions 1 and 2 have a named level; any other position maps to Unknown.
        /// </summary>
        private static GainExperience GetGainExperience(int position)
        {
            switch (position)
            {
                case 1:
                    return GainExperience.Novice;

                case 2:
                    return GainExperience.Familiar;

                default:
                    return GainExperience.Unknown;
            }
        }

        #endregion
    }
}
