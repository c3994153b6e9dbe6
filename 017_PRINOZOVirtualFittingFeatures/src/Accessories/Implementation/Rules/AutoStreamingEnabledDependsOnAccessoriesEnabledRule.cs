namespace PRINOZO.VirtualFitting.Features.Accessories.Implementation.Rules
{
	using System.Collections.Generic;
	using PRINOZO.VirtualFitting.Features.Framework.Adjustments;
	using PRINOZO.Common.Extensions.System;
	using System.Linq;

	/// <summary>
	/// The surf link media adjustment is removed from the accessories list handed to the base
	/// class, so it only counts through _isMediaAccessoryEnabledAdjustment.
	/// </summary>
	public class AutoStreamingEnabledDependsOnAccessoriesEnabledRule : AutoStreamingEnabledDependsOnMediaAccessoryAndAudioStreamingPerPresetRule, IAdjustmentPositionDependencyRule<bool, bool>
	{
		#region construction

		/// <summary>Initializes a new instance of the <see cref="AutoStreamingEnabledDependsOnAccessoriesEnabledRule"/> class.</summary>
		/// <param name="allAccessoriesAdjustments">Set of all accessories adjustments (including surf link media adjustments)</param>
		public AutoStreamingEnabledDependsOnAccessoriesEnabledRule(IEnumerable<IReadOnlyAdjustment<bool>> allAccessoriesAdjustments, IEnumerable<IReadOnlyAdjustment<bool>> audioStreamingEnabledAdjustments, IReadOnlyAdjustment<bool> surfLinkMediaAdjustment)
			: base(allAccessoriesAdjustments?.Where(x => x != surfLinkMediaAdjustment), audioStreamingEnabledAdjustments)
		{
			this._isMediaAccessoryEnabledAdjustment = surfLinkMediaAdjustment.ThrowIfNull(nameof(surfLinkMediaAdjustment));
		}

		#endregion

		#region Access

		private IReadOnlyAdjustment<bool> _isMediaAccessoryEnabledAdjustment;

		#endregion

		#region IAdjustmentPositionDependencyRule

		public override void Apply(IReadOnlyAdjustment<bool> changingAdjustment, PositionChangedEventArgs<bool> positionChangeInfo, IAdjustment<bool> affectedAdjustment)
		{
			changingAdjustment.ThrowIfNull(nameof(changingAdjustment));
			positionChangeInfo.ThrowIfNull(nameof(positionChangeInfo));
			affectedAdjustment.ThrowIfNull(nameof(affectedAdjustment));

			IAdjustment<bool> autoStreamingAdjustment = affectedAdjustment;
			bool changingPosition = positionChangeInfo.NewPosition;

			// if  some known adjustment apart from the surf link is true, the changing adjustment has no influence on auto streaming AND surf link setting follows accessories setting
			var enabledOtherKnownAccessoriesAdjustments = _accessoriesAdjustmentsMinusMediaStreamer.Where(x => x != changingAdjustment && x.Position).AsReadOnlyList();

			// Another enabled accessory or an enabled media accessory keeps auto streaming
			// selectable; the changing adjustment alone does not turn it off.
			if (enabledOtherKnownAccessoriesAdjustments.Count != 0 || _isMediaAccessoryEnabledAdjustment.Position)
			{
				if (changingPosition)
				{
					// Switching on while only the media accessory is active may require per-preset
					// streaming to set the auto streaming position.
					if (this.NeedToSetAutoStreamingBasedOnPerPresetStreaming(_isMediaAccessoryEnabledAdjustment, autoStreamingAdjustment))
					{
						this.SetAutoStreamingState(autoStreamingAdjustment, _isMediaAccessoryEnabledAdjustment);
						return;
					}
				}

				if (!autoStreamingAdjustment.Enabled)
				{
					autoStreamingAdjustment.Enabled = true;
				}
				return;
			}

			// With nothing else enabled, the changing accessory alone decides whether auto
			// streaming is on or off and enabled.
			if (changingPosition)
			{
				// if currently no other accessories are enabled and the changing adjustment triggered a change, an auto streaming enabled is active
				TurnOnAutoStreaming(autoStreamingAdjustment);
			}
			else
			{
				// if currently no other accessories are enabled and the changing adjustment triggered a change, an auto streaming enabled is not active
				if (autoStreamingAdjustment.Enabled)
				{
					TurnOffAutoStreaming(autoStreamingAdjustment);
				}
			}
		}

		#endregion
	}
}
