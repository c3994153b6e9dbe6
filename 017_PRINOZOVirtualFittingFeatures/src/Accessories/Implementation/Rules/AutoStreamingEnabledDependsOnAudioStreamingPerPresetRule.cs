/*
 * Recomputes automatic streaming when a per-preset audio streaming switch changes, reusing the
 * base class's media-accessory checks with the switch's new position as the trigger.
 */
namespace PRINOZO.VirtualFitting.Features.Accessories.Implementation.Rules
{
	using System.Collections.Generic;
	using PRINOZO.VirtualFitting.Features.Framework.Adjustments;
	using PRINOZO.Common.Extensions.System;

	public class AutoStreamingEnabledDependsOnAudioStreamingPerPresetRule : AutoStreamingEnabledDependsOnMediaAccessoryAndAudioStreamingPerPresetRule, IAdjustmentPositionDependencyRule<bool, bool>
	{
		#region construction

		/// <summary>Initializes a new instance of the <see cref="AutoStreamingEnabledDependsOnAudioStreamingPerPresetRule"/> class.</summary>
		public AutoStreamingEnabledDependsOnAudioStreamingPerPresetRule(
			IReadOnlyAdjustment<bool> isMediaAccessoryEnabledAdjustment,
			IEnumerable<IReadOnlyAdjustment<bool>> otherAccessoriesAdjustments,
			IEnumerable<IReadOnlyAdjustment<bool>> audioStreamingEnabledAdjustments)
			: base(otherAccessoriesAdjustments, audioStreamingEnabledAdjustments)
		{
			isMediaAccessoryEnabledAdjustment.ThrowIfNull(nameof(isMediaAccessoryEnabledAdjustment));
			this._isMediaAccessoryEnabledAdjustment = isMediaAccessoryEnabledAdjustment;
		}

		#endregion

		#region Access

		private IReadOnlyAdjustment<bool> _isMediaAccessoryEnabledAdjustment;

		#endregion

		#region IAdjustmentPositionDependencyRule

		/// <summary>
		/// Passing NewPosition limits the base logic to edge cases, and only while the media
		/// accessory is on and no other accessory is on. Enabling the first streaming preset (count
		/// 1) turns auto streaming on, and disabling the last one (count 0) turns it off. Enabling
		/// a third preset while two are already on changes nothing.
		/// </summary>
		public override void Apply(IReadOnlyAdjustment<bool> changingAdjustment, PositionChangedEventArgs<bool> positionChangeInfo, IAdjustment<bool> affectedAdjustment)
		{
			IAdjustment<bool> autoStreamingAdjustment = affectedAdjustment;
			this.SetAutoStreamingState(autoStreamingAdjustment, this._isMediaAccessoryEnabledAdjustment, positionChangeInfo.NewPosition);
		}

		#endregion
	}
}
