/*
 * Combines a manual gain acclimation sub-feature and an optional automatic one into a single
 * feature. The manual parts are required. The automatic parts may be null, in which case automatic
 * mode reads as off and only manual values are serialized. When the automatic IsEnabled adjustment
 * is switched off outside deserialization and reset, any progress made is mapped onto the manual
 * experience level. The automatic feature then either keeps its setup values or is reset.
 */
using System;
using System.Collections.Generic;
using PRINOZO.Common.ComponentFramework;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Common.Extensions.System;
using PRINOZO.Common.Logging;
using PRINOZO.VirtualFitting.Features.Framework;

namespace PRINOZO.VirtualFitting.Features.GainAcclimation.Implementation
{
    public class GainAcclimationFeature : IGainAcclimationFeature, IFeature, IGainAcclimationServiceAccess, IGainAcclimationSerialization
    {
        private const int NoviceStartingLevel = 1;
        private const int ExperiencedStartingLevel = 2;

        public GainAcclimationFeature(IManualGainAcclimationSubFeature manualGainAcclimation,
                                      IManualGainAcclimationServiceAccess manualGainAcclimationServiceAccess,
                                      IAutomaticGainAcclimationSubFeature automaticGainAcclimation,
                                      IAutomaticGainAcclimationServiceAccess automaticGainAcclimationServiceAccess,
                                      Logger logger)
        {
            ManualGainAcclimation = manualGainAcclimation.ThrowIfNull("manualGainAcclimation");
            ManualGainAcclimationServiceAccess = manualGainAcclimationServiceAccess.ThrowIfNull("ManualGainAcclimationServiceAccess");
            AutomaticGainAcclimation = automaticGainAcclimation;
            AutomaticGainAcclimationServiceAccess = automaticGainAcclimationServiceAccess;
            // Subscribes only when the automatic access exists, since the handler reads its
            // values.
            if (AutomaticGainAcclimationServiceAccess != null)
            {
                AutomaticGainAcclimationServiceAccess.IsEnabled.PositionChanged
                    += IsEnabled_PositionChanged;
            }
        }

        public bool IsInAutomaticMode
        {
            // False when no automatic sub-feature was supplied.
            get { return AutomaticGainAcclimation != null && AutomaticGainAcclimation.IsEnabled.Position; }
        }

        public IManualGainAcclimationSubFeature ManualGainAcclimation { get; }

        [SubMembersNeedDependencies]
        public IAutomaticGainAcclimationSubFeature AutomaticGainAcclimation { get; }

        public IManualGainAcclimationServiceAccess ManualGainAcclimationServiceAccess { get; }

        [SubMembersNeedDependencies]
        [FulfillsDependencies]
        public IAutomaticGainAcclimationServiceAccess AutomaticGainAcclimationServiceAccess { get; }

        // Handler to update the Manual Auto Acc feature Experience Level based on the Auto Level.
        private void IsEnabled_PositionChanged(object sender, Framework.Adjustments.PositionChangedEventArgs<bool> e)
        {
            // Ignores changes replayed during deserialization and changes caused by the automatic
            // feature's own Reset, which would otherwise re-enter this handler.
            if (e.IsDeserializing
                || AutomaticGainAcclimationServiceAccess.IsResetting)
            {
                return;
            }

            // Only the switch to disabled is handled; enabling does nothing here.
            if (!AutomaticGainAcclimationServiceAccess.IsEnabled.Position)
            {
                // calc manual XL level here
                if (AutomaticGainAcclimationServiceAccess.StepCounter > 0 || AutomaticGainAcclimationServiceAccess.StepTimeSpan > TimeSpan.Zero)
                {
                    SetManualExperienceLevelBasedOnCurrentStepCounter();
                }

                // While still in setup (time remaining and nothing elapsed) the chosen settings
                // are kept and only ModelChanged is raised; otherwise, including after a completed
                // run, progress is cleared by Reset.
                if (AutomaticGainAcclimationServiceAccess.TotalTimeRemainingInHours != 0 && AutomaticGainAcclimationServiceAccess.TotalTimeElapsedInHours == 0)
                {
                    AutomaticGainAcclimationServiceAccess.FireModelChanged(); // Update other feature criteria
                }
                else
                {
                    AutomaticGainAcclimation.Reset();
                }
            }
        }

        /// <summary>
        /// Maps the current step counter onto a manual experience level through a table picked by
        /// the starting level. For example, starting level 1 with counter 3 gives Familiar, and
        /// starting level 2 with counter 4 gives Experienced. A starting level other than 1 or 2
        /// throws InvalidOperationException, and a counter outside 0 to 6 makes the dictionary
        /// lookup throw KeyNotFoundException.
        /// </summary>
        private void SetManualExperienceLevelBasedOnCurrentStepCounter()
        {
            var stepCounterToMEL = new Dictionary<int, GainExperience>();
            switch (AutomaticGainAcclimationServiceAccess.StartingLevel.Position)
            {
                case NoviceStartingLevel:
                    stepCounterToMEL.Add(0, GainExperience.Novice);
                    stepCounterToMEL.Add(1, GainExperience.Novice);
                    stepCounterToMEL.Add(2, GainExperience.Familiar);
                    stepCounterToMEL.Add(3, GainExperience.Familiar);
                    stepCounterToMEL.Add(4, GainExperience.Familiar);
                    stepCounterToMEL.Add(5, GainExperience.Experienced);
                    stepCounterToMEL.Add(6, GainExperience.Experienced);
                    break;

                case ExperiencedStartingLevel:
                    stepCounterToMEL.Add(0, GainExperience.Familiar);
                    stepCounterToMEL.Add(1, GainExperience.Familiar);
                    stepCounterToMEL.Add(2, GainExperience.Familiar);
                    stepCounterToMEL.Add(3, GainExperience.Familiar);
                    stepCounterToMEL.Add(4, GainExperience.Experienced);
                    stepCounterToMEL.Add(5, GainExperience.Experienced);
                    stepCounterToMEL.Add(6, GainExperience.Experienced);
                    break;
                default:
                    throw new InvalidOperationException(FormattableString.Invariant($"{AutomaticGainAcclimationServiceAccess.StartingLevel.Position} is an invalid value for starting level"));
            }

            // The experience level is enabled before its position is written.
            ManualGainAcclimation.ExperienceLevel.Enabled = true;
            ManualGainAcclimation.ExperienceLevel.Position = stepCounterToMEL[AutomaticGainAcclimationServiceAccess.StepCounter];
        }

        public ReadOnlyModeledInstrumentValues SerializeForTargetMatch()
        {
            var instrumentValues = new ReadOnlyModeledInstrumentValues();
            // Manual values come first, followed by automatic values when the automatic access
            // exists.
            instrumentValues.AddRange(ManualGainAcclimationServiceAccess.SerializeForTargetMatch());

            if (AutomaticGainAcclimationServiceAccess != null)
            {
                instrumentValues.AddRange(AutomaticGainAcclimationServiceAccess.SerializeForTargetMatch());
            }

            return instrumentValues;
        }
    }
}
