/*
 * Holds two accessory rules. One keeps a favorite-button action's JumpToMemory4 option available
 * only while the program-four environment is not Disabled. The other sets the microphone levels
 * used during streaming from the acoustic options of one or both sides.
 */
namespace PRINOZO.VirtualFitting.Features.Accessories.Implementation.Rules
{
	using PRINOZO.Common.Extensions.System;
	using PRINOZO.VirtualFitting.ComponentFramework.Data;
	using PRINOZO.VirtualFitting.Features.Framework.Adjustments;

	public class LEAudioFavoriteButtonActionDependsOnProgramFourEnvironmentRule : IAdjustmentPositionDependencyRule<EnvironmentName, FavoriteButtonAction>
	{
		#region Construction and destruction

		/// <summary>Initializes a new instance of the <see cref="LEAudioFavoriteButtonActionDependsOnProgramFourEnvironmentRule"/> class.</summary>
		public LEAudioFavoriteButtonActionDependsOnProgramFourEnvironmentRule(FavoriteButtonAction defaultAction)
		{
			ObjectExtensions.ThrowIfNull(defaultAction, nameof(defaultAction));
			this._defaultAction = defaultAction;
		}

		#endregion

		#region Access

		private readonly FavoriteButtonAction _defaultAction;

		#endregion

		#region IAdjustmentPositionDependencyRule

		public void Apply(IReadOnlyAdjustment<EnvironmentName> changingAdjustment, PositionChangedEventArgs<EnvironmentName> positionChangeInfo, IAdjustment<FavoriteButtonAction> affectedAdjustment)
		{
			ObjectExtensions.ThrowIfNull(affectedAdjustment, nameof(affectedAdjustment));
			ObjectExtensions.ThrowIfNull(changingAdjustment, nameof(changingAdjustment));

			IAdjustment<FavoriteButtonAction> lowPriorityButtonAdjustment = affectedAdjustment;

			// Adjustments whose position map has no JumpToMemory4 entry are left untouched.
			if (!lowPriorityButtonAdjustment.PositionMap.ContainsPosition(FavoriteButtonAction.JumpToMemory4))
			{
				return;
			}

			bool enabled = changingAdjustment.Position != EnvironmentName.Disabled;
			// The position is moved to the default action before the entry is disabled, so an
			// enabled adjustment is not left on an option that is switched off. A disabled
			// adjustment keeps its position.
			if (!enabled && lowPriorityButtonAdjustment.Position == FavoriteButtonAction.JumpToMemory4 && lowPriorityButtonAdjustment.Enabled)
			{
				lowPriorityButtonAdjustment.Position = this._defaultAction;
			}
			// This runs on every change, so the entry is enabled again as soon as the environment
			// leaves Disabled.
			lowPriorityButtonAdjustment.PositionMap[FavoriteButtonAction.JumpToMemory4].Enabled = enabled;
		}

		#endregion
	}

	public class AidMicrophoneLevelDuringStreamingDependsOnAcousticOptionsRule
	{
		#region Construction

		/// <summary>Initializes a new instance of the <see cref="AidMicrophoneLevelDuringStreamingDependsOnAcousticOptionsRule"/> class.</summary>
		public AidMicrophoneLevelDuringStreamingDependsOnAcousticOptionsRule(IAdjustment<MicrophoneLevel> microphoneLevelDuringStreaming, IAdjustment<MicrophoneLevel> microphoneLevelDuringPhoneStreaming, AcousticOptions.IAcousticOptionsFeature acousticOptionsFeature)
		{
			this._microphoneLevelDuringStreaming = microphoneLevelDuringStreaming;
			this._microphoneLevelDuringPhoneStreaming = microphoneLevelDuringPhoneStreaming;
			this._acousticOptionsFeature = acousticOptionsFeature;
		}

		#endregion

		#region Access

		private readonly IAdjustment<MicrophoneLevel> _microphoneLevelDuringStreaming;
		private readonly IAdjustment<MicrophoneLevel> _microphoneLevelDuringPhoneStreaming;
		private readonly AcousticOptions.IAcousticOptionsFeature _acousticOptionsFeature;
		#endregion

		/// <summary>
		/// Optional. When it is null, only this side's acoustic options decide the streaming
		/// microphone level.
		/// </summary>
		public AcousticOptions.IAcousticOptionsFeature AcousticOptionsFeatureOtherSide { get; set; }

		#region Methods

		/// <summary>
		/// The position type and value are ignored and only the deserializing flag is read, so the
		/// method can follow any adjustment's change.
		/// </summary>
		public void Apply<TPosition>(PositionChangedEventArgs<TPosition> args)
		{
			if (args.IsDeserializing)
			{
				return;
			}

			this._microphoneLevelDuringStreaming.Position = DetermineMicStreamingLevel(this._acousticOptionsFeature, this.AcousticOptionsFeatureOtherSide);
			// The phone-streaming level is always set to Reduced, whatever the acoustic options
			// are.
			this._microphoneLevelDuringPhoneStreaming.Position = MicrophoneLevel.Reduced;
		}

		public static MicrophoneLevel DetermineMicStreamingLevel(AcousticOptions.IAcousticOptionsFeature acousticOptionsFeature, AcousticOptions.IAcousticOptionsFeature acousticOptionsFeatureOtherSide = null)
		{
			// The result is Reduced only when this side is not open and the other side is absent
			// or also not open. For example, this side not open but the other side open gives Off.
			return !acousticOptionsFeature.IsOpen(true) && (acousticOptionsFeatureOtherSide == null || !acousticOptionsFeatureOtherSide.IsOpen(true)) ? MicrophoneLevel.Reduced : MicrophoneLevel.Off;
		}

		#endregion
	}
}
