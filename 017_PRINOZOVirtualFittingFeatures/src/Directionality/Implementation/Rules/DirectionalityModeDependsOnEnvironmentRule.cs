/*
 * Adjusts the directionality-mode adjustment when the environment changes. Apply first decides
 * whether the whole adjustment is usable, which it is not in telephone-related or telecoil
 * environments. It then decides whether the Adaptive and Dynamic positions are offered, which they
 * are not in Music, and sets Enabled flags on the adjustment and on those position-map entries.
 * IsRunning is true only while Apply runs, so other code can tell that a change came from this
 * rule. The public helpers apply each of the two checks on its own.
 */
using System;

using PRINOZO.Common.Extensions.System;
using PRINOZO.Common.Logging;
using PRINOZO.VirtualFitting.Features.Framework.Adjustments;
using PRINOZO.VirtualFitting.ComponentFramework.Data;

namespace PRINOZO.VirtualFitting.Features.Directionality.Implementation.Rules
{
	public class DirectionalityModeDependsOnEnvironmentRule : IAdjustmentPositionDependencyRule<EnvironmentName, DirectionalityMode>
	{
		private readonly ICategorizedLogger _categorizedLogger;

		public bool IsRunning { get; private set; }

		public DirectionalityModeDependsOnEnvironmentRule(ICategorizedLogger categorizedLogger)
		{
			_categorizedLogger = categorizedLogger.ThrowIfNull("categorizedLogger");
		}

		public void Apply(IReadOnlyAdjustment<EnvironmentName> changingAdjustment, PositionChangedEventArgs<EnvironmentName> positionChangeInfo, IAdjustment<DirectionalityMode> affectedAdjustment)
		{
			var environmentAdjustment = changingAdjustment.ThrowIfNull(nameof(changingAdjustment));
			var directionalityModeAdjustment = affectedAdjustment.ThrowIfNull(nameof(affectedAdjustment));

            // Reset in the finally block so an exception thrown while updating the adjustment does
            // not leave the rule flagged as running.
            IsRunning = true;

            try
            {
                // The two checks are independent. A telecoil environment disables the adjustment
                // but still re-enables Adaptive and Dynamic, because it is not Music.
                if (!DisableDirectionalityModeAdjustmentIfNeeded(directionalityModeAdjustment, environmentAdjustment.Position))
                {
                    directionalityModeAdjustment.Enabled = true;
                }

                if (!DisableAdaptiveAndDynamicModesIfNeeded(directionalityModeAdjustment, environmentAdjustment.Position))
                {
                    SetDirectionalityModePositionMap(directionalityModeAdjustment, true, _categorizedLogger);
                }
            }
            finally
            {
                IsRunning = false;
            }
		}

		/// <summary>
		/// Returns true when it disabled the adjustment, and callers use false to re-enable it, as
		/// Apply does. Unlike the adaptive-mode helpers, it does not check the adjustment for null.
		/// </summary>
		public static bool DisableDirectionalityModeAdjustmentIfNeeded(IAdjustment<DirectionalityMode> directionalityModeAdjustment, EnvironmentName environment)
		{
			if (ShouldDirectionalityModeBeDisabled(environment))
			{
				directionalityModeAdjustment.Enabled = false;
				return true;
			}

			return false;
		}

		/// <summary>
		/// Only ever sets Enabled to true. In a telephone-related or telecoil environment it leaves
		/// the current state alone.
		/// </summary>
		public static void EnableDirectionalityModeAdjustmentIfNeeded(IAdjustment<DirectionalityMode> directionalityModeAdjustment, EnvironmentName environment)
		{
			if (!ShouldDirectionalityModeBeDisabled(environment))
			{
				directionalityModeAdjustment.Enabled = true;
			}
		}

		private static bool ShouldDirectionalityModeBeDisabled(EnvironmentName environment)
		{
			return environment.IsTelephoneRelatedEnvironment ||
					environment.IsTelecoilEnvironment;
		}

		public void EnableAdaptiveAndDynamicModesIfNeeded(IAdjustment<DirectionalityMode> directionalityModeAdjustment, EnvironmentName environment)
		{
			if (directionalityModeAdjustment != null && !ShouldAdaptiveAndDynamicModesBeDisabled(environment))
			{
				SetDirectionalityModePositionMap(directionalityModeAdjustment, true, _categorizedLogger);
			}
		}

		/// <summary>
		/// Returns false and changes nothing for a null adjustment or for any environment other
		/// than Music, which lets Apply re-enable the two modes in that case.
		/// </summary>
		public bool DisableAdaptiveAndDynamicModesIfNeeded(IAdjustment<DirectionalityMode> directionalityModeAdjustment, EnvironmentName environment)
		{
			if (directionalityModeAdjustment == null || !ShouldAdaptiveAndDynamicModesBeDisabled(environment))
			{
				return false;
			}

			SetDirectionalityModePositionMap(directionalityModeAdjustment, false, _categorizedLogger);
			return true;
		}

		private static bool ShouldAdaptiveAndDynamicModesBeDisabled(EnvironmentName environment)
		{
			return environment == EnvironmentName.Music;
		}

		/// <summary>
		/// The currently selected position is never disabled. In Music with Position Adaptive,
		/// Adaptive keeps its state and only Dynamic is disabled, while enabling has no such
		/// exception. Positions absent from the map are skipped and nothing is logged for them.
		/// </summary>
		private static void SetDirectionalityModePositionMap(IAdjustment<DirectionalityMode> directionalityModeAdjustment, bool isEnable, ICategorizedLogger categorizedLogger)
		{
			if (directionalityModeAdjustment.PositionMap.ContainsPosition(DirectionalityMode.Adaptive) &&
			    (isEnable || directionalityModeAdjustment.Position != DirectionalityMode.Adaptive))
			{
				directionalityModeAdjustment.PositionMap[DirectionalityMode.Adaptive].Enabled = isEnable;
				categorizedLogger.Debug(FormattableString.Invariant($"Changing directionalityMode adaptive position to {isEnable}"));
			}

			if (directionalityModeAdjustment.PositionMap.ContainsPosition(DirectionalityMode.Dynamic) &&
			    (isEnable || directionalityModeAdjustment.Position != DirectionalityMode.Dynamic))
			{
				directionalityModeAdjustment.PositionMap[DirectionalityMode.Dynamic].Enabled = isEnable;
				categorizedLogger.Debug(FormattableString.Invariant($"Changing directionalityMode dynamic position to {isEnable}"));
			}
		}
	}
}
