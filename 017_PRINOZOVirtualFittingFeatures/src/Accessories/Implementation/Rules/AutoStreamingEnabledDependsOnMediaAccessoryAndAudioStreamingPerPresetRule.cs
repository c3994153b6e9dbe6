namespace PRINOZO.VirtualFitting.Features.Accessories.Implementation.Rules
{
	using System.Collections.Generic;
	using System.Linq;
	using PRINOZO.VirtualFitting.Features.Framework.Adjustments;
	using PRINOZO.Common.Extensions.System;

	/// <summary>Turns automatic media audio streaming on or off, depending both on the state of the multimedia accessories, and on the per-preset streaming state.</summary>
	public class AutoStreamingEnabledDependsOnMediaAccessoryAndAudioStreamingPerPresetRule : IAdjustmentPositionDependencyRule<bool, bool>
	{
		#region construction

		/// <summary>Initializes a new instance of the <see cref="AutoStreamingEnabledDependsOnMediaAccessoryAndAudioStreamingPerPresetRule"/> class.</summary>
		/// <param name="accessoriesAdjustmentsMinusMediaStreamer">Set of all accessories adjustments that do not contribute to Media Streaming being enabled
		///	(the surflink media streaming adjustment or the cochlear implant media streaming adjustment as identified in <see cref="ISurfLinkMediaDevice.IsMediaAccessoryEnabledAdjustment" />)</param>
		public AutoStreamingEnabledDependsOnMediaAccessoryAndAudioStreamingPerPresetRule(
			IEnumerable<IReadOnlyAdjustment<bool>> accessoriesAdjustmentsMinusMediaStreamer,
			IEnumerable<IReadOnlyAdjustment<bool>> audioStreamingEnabledAdjustments)
		{
			// A null list is treated as empty, so "no other accessory enabled" holds.
			this._accessoriesAdjustmentsMinusMediaStreamer = accessoriesAdjustmentsMinusMediaStreamer?.AsReadOnlyList() ?? new IAdjustment<bool>[] { };
			this._audioStreamingEnabledAdjustments = audioStreamingEnabledAdjustments?.AsReadOnlyList() ?? new IAdjustment<bool>[] { };
		}

		#endregion

		#region Access

		/// <summary>List of all other accessories that do not support per-preset-streaming</summary>
		protected readonly IReadOnlyList<IReadOnlyAdjustment<bool>> _accessoriesAdjustmentsMinusMediaStreamer;

		private readonly IReadOnlyList<IReadOnlyAdjustment<bool>> _audioStreamingEnabledAdjustments;

		/// <summary>
		/// Counted on every access, so it always reflects the current preset positions.
		/// </summary>
		protected int StreamingEnabledPresetCount => this._audioStreamingEnabledAdjustments.Count(x => x.Position);
		#endregion

		#region IAdjustmentPositionDependencyRule

		public virtual void Apply(IReadOnlyAdjustment<bool> changingAdjustment, PositionChangedEventArgs<bool> positionChangeInfo, IAdjustment<bool> affectedAdjustment)
		{
			this.SetAutoStreamingState(affectedAdjustment, changingAdjustment);
		}

		#endregion

		#region methods and properties
		/// <summary>
		/// Turns auto streaming on if at least one preset streams and off otherwise, but only when
		/// the media accessory is the sole enabled accessory.
		/// </summary>
		protected void SetAutoStreamingState(IAdjustment<bool> autoStreamingAdjustment, IReadOnlyAdjustment<bool> isMediaAccessoryEnabledAdjustment, bool? isTriggeredByAudioStreamingEnabled = default)
		{
			autoStreamingAdjustment.ThrowIfNull(nameof(autoStreamingAdjustment));
			isMediaAccessoryEnabledAdjustment.ThrowIfNull(nameof(isMediaAccessoryEnabledAdjustment));

			if (!this.NeedToSetAutoStreamingBasedOnPerPresetStreaming(isMediaAccessoryEnabledAdjustment, autoStreamingAdjustment, isTriggeredByAudioStreamingEnabled))
			{
				return;
			}

			if (this.StreamingEnabledPresetCount > 0)
			{
				TurnOnAutoStreaming(autoStreamingAdjustment);
			}
			else
			{
				TurnOffAutoStreaming(autoStreamingAdjustment);
			}
		}

		protected bool NeedToSetAutoStreamingBasedOnPerPresetStreaming(IReadOnlyAdjustment<bool> isMediaAccessoryEnabledAdjustment, IReadOnlyAdjustment<bool> autoStreamingAdjustment, bool? isTriggeredByAudioStreamingEnabled = default)
		{
			bool isMediaAccessoryEnabled = isMediaAccessoryEnabledAdjustment?.Position ?? false;
			bool isOtherAccessoryAreEnabled = this._accessoriesAdjustmentsMinusMediaStreamer.Any(x => x.Position);
			// Per-preset streaming only decides when the media accessory is on and no other
			// accessory is; otherwise the accessory rule decides.
			if (!isMediaAccessoryEnabled || isOtherAccessoryAreEnabled)
			{
				return false;
			}

			// this zero check is due to initial setup with theses settings:
			//		per-preset-streaming: Preset1=disabled, Preset2=enabled
			//	then setting a logic for another non-media accessory (e.g. Temple Button -> On Off)
			//	then climbing the learning ladder to the point of the surflink-enabled cochlear implant
			//	then switching on a non-media accessory (before :
			//	since switching a non-media accessory on has no effect while any media accessory is active,
			//	we need to switch the auto streaming for per-preset streaming, but not the media accessory
			if (this.StreamingEnabledPresetCount > 0)
			{
				// Triggered by a preset turning on with a count of 1, meaning this preset is the
				// first to stream.
				bool isTriggeredByOneEnabledPreset = (isTriggeredByAudioStreamingEnabled == true) && (this.StreamingEnabledPresetCount == 1);
				// A preset change other than that first switch-on leaves auto streaming as it is,
				// e.g. turning on a second preset.
				if(isTriggeredByAudioStreamingEnabled != null && !isTriggeredByOneEnabledPreset)
				{
					return false;
				}
				// With presets streaming, an update is needed only if auto streaming is currently
				// off.
				return !autoStreamingAdjustment.Position;
			}
			
			// No preset streams, so auto streaming must be updated to turn off.
			return true;
		}

		protected static void TurnOffAutoStreaming(IAdjustment<bool> autoStreamingAdjustment)
		{
			// Already disabled means already off; Position is cleared before Enabled so the write
			// happens while the adjustment can still take it.
			if (!autoStreamingAdjustment.Enabled)
			{
				return;
			}

			autoStreamingAdjustment.Position = false;
			autoStreamingAdjustment.Enabled = false;
		}

		protected static void TurnOnAutoStreaming(IAdjustment<bool> autoStreamingAdjustment)
		{
			// Enabled is set first so that the Position write is accepted.
			autoStreamingAdjustment.Enabled = true;
			autoStreamingAdjustment.Position = true;
		}
		#endregion
	}
}
