/*
 * Singleton rule that keeps a boolean adjustment from being switched back off: whenever the
 * affected adjustment's Position is true, the false entry of its position map is disabled. The
 * shared instance is created lazily by ThreadSafe.LazyInit behind Common, and the constructor is
 * private. When Position is false nothing is touched, so this rule never re-enables the false
 * entry.
 */
#region Imported Namespaces

using PRINOZO.Common.Extensions.System;
using PRINOZO.VirtualFitting.Features.Framework.Adjustments;

#endregion

namespace PRINOZO.VirtualFitting.Features.Meco.Implementation.Rules
{
	public class IsMandarinAdaptationEnabledDependsOnItselfRule : IAdjustmentPositionDependencyRule<bool, bool>
	{
		#region Static Fields and Constants

		private static IsMandarinAdaptationEnabledDependsOnItselfRule _common;

		#endregion


		#region Static Properties

		public static IsMandarinAdaptationEnabledDependsOnItselfRule Common
		{
			get => ThreadSafe.LazyInit(ref _common, () => new IsMandarinAdaptationEnabledDependsOnItselfRule());
		}

		#endregion


		#region Constructors

		private IsMandarinAdaptationEnabledDependsOnItselfRule() { }

		#endregion


		#region Methods

		public void Apply(
			IReadOnlyAdjustment<bool> changingAdjustment,
			PositionChangedEventArgs<bool> positionChangeInfo,
			IAdjustment<bool> affectedAdjustment)
		{
			// Both arguments must be non-null, even though only the affected adjustment is read.
			changingAdjustment.ThrowIfNull(nameof(changingAdjustment));
			affectedAdjustment.ThrowIfNull(nameof(affectedAdjustment));

			var isEnabled = affectedAdjustment;

			if (isEnabled.Position)
			{
				isEnabled.PositionMap[false].Enabled = false;
			}
		}

		#endregion
	}
}
