/*
 * Sets automatic streaming on exactly when an environment adjustment is set to Streaming, and off
 * otherwise. A single shared instance serves all callers.
 */
namespace PRINOZO.VirtualFitting.Features.Accessories.Implementation.Rules
{
	using PRINOZO.Common.Extensions.System;
	using PRINOZO.VirtualFitting.ComponentFramework.Data;
	using PRINOZO.VirtualFitting.Features.Framework.Adjustments;

	public class AutoStreamingEnabledDependsOnAutoStreamingEnvironmentRule : IAdjustmentPositionDependencyRule<EnvironmentName, bool>
	{
		#region Methods and Properties

		private static AutoStreamingEnabledDependsOnAutoStreamingEnvironmentRule _common;
		/// <summary>
		/// The constructor is private, so Common is the only way to get an instance. The instance
		/// is created on first access through ThreadSafe.LazyInit.
		/// </summary>
		public static AutoStreamingEnabledDependsOnAutoStreamingEnvironmentRule Common
		{
			get
			{
				return ThreadSafe.LazyInit(ref _common, () => new AutoStreamingEnabledDependsOnAutoStreamingEnvironmentRule());
			}
		}
		#endregion

		#region Construction

		private AutoStreamingEnabledDependsOnAutoStreamingEnvironmentRule()
		{
		}

		#endregion

		#region IAdjustmentPositionDependencyRule

		/// <summary>Listens on changes of <paramref name="changingAdjustment"/> and adjusts <paramref name="affectedAdjustment" /> = automatic streaming accordingly.</summary>
		public void Apply(IReadOnlyAdjustment<EnvironmentName> changingAdjustment, PositionChangedEventArgs<EnvironmentName> positionChangeInfo, IAdjustment<bool> affectedAdjustment)
		{
			changingAdjustment.ThrowIfNull(nameof(changingAdjustment));
			positionChangeInfo.ThrowIfNull(nameof(positionChangeInfo));
			affectedAdjustment.ThrowIfNull(nameof(affectedAdjustment));

			// Changes replayed while deserializing leave the affected adjustment as it was loaded
			// instead of overwriting it.
			if (positionChangeInfo.IsDeserializing)
			{
				return;
			}
			IReadOnlyAdjustment<EnvironmentName> changingEnvironmentAdjustment = changingAdjustment;
			// Any environment other than Streaming, not just Disabled, sets the position to false.
			affectedAdjustment.Position = changingEnvironmentAdjustment.Position == EnvironmentName.Streaming;
		}

		#endregion
	}
}
