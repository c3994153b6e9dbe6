using System;
using System.Linq;
using PRINOZO.Common.Extensions.System;
using PRINOZO.VirtualFitting.ComponentFramework.Data;
using PRINOZO.VirtualFitting.Features.Framework.Adjustments;

namespace PRINOZO.VirtualFitting.Features.Environments.Implementation.Rules
{
/// <summary>
/// Rule that moves this side's environment so it stays compatible with the other side's environment
/// after the other side changes.
/// </summary>
public class PairEnvironmentsBinaurallyRule : IAdjustmentPositionDependencyRule<EnvironmentName, EnvironmentName>
{
	private readonly Action<bool> _setIsBeingAppliedAction;
	private readonly IHasEnvironmentBinauralSyncStatus _otherSideEnvironmentBinauralSyncStatusProvider;
	private readonly IEnvironmentsFeature _environmentsFeature;
	private readonly Func<bool> _isOtherSideInTestMode;
	private readonly Func<bool> _isInTestMode;

	public PairEnvironmentsBinaurallyRule(IEnvironmentsFeature environmentFeature, Action<bool> setIsBeingAppliedAction,
		IHasEnvironmentBinauralSyncStatus otherSideEnvironmentBinauralSyncStatusProvider,
		Func<bool> isInTestMode, Func<bool> isOtherSideInTestMode)
	{
		_environmentsFeature = environmentFeature;
		_isOtherSideInTestMode = isOtherSideInTestMode.ThrowIfNull(nameof(isOtherSideInTestMode));
		_isInTestMode = isInTestMode.ThrowIfNull(nameof(isInTestMode));
		_setIsBeingAppliedAction = setIsBeingAppliedAction.ThrowIfNull(nameof(setIsBeingAppliedAction));
		_otherSideEnvironmentBinauralSyncStatusProvider = otherSideEnvironmentBinauralSyncStatusProvider.ThrowIfNull(nameof(otherSideEnvironmentBinauralSyncStatusProvider));
	}

	public void Apply(IReadOnlyAdjustment<EnvironmentName> changingAdjustment, PositionChangedEventArgs<EnvironmentName> positionChangeInfo, IAdjustment<EnvironmentName> affectedAdjustment)
	{
		// Skipping while the other side is already syncing stops the two sides from endlessly
		// re-triggering each other's rule.
		if (_otherSideEnvironmentBinauralSyncStatusProvider.IsBinauralSyncInProgress || _otherSideEnvironmentBinauralSyncStatusProvider.ForceSkipSynchronization)
		{
			return;
		}

		// The flag is raised for the whole rule and cleared in finally, so it is reset even when
		// ApplyRule throws.
		_setIsBeingAppliedAction.Invoke(true);

		var changingEnvironmentAdjustment = changingAdjustment;
		var affectedEnvironmentAdjustment = affectedAdjustment;
		var changingEnvironment = changingEnvironmentAdjustment.Position;

		try
		{
			ApplyRule(changingEnvironment, affectedEnvironmentAdjustment, _environmentsFeature,
				changingEnvironmentAdjustment, _isInTestMode, _isOtherSideInTestMode);
		}
		finally
		{
			_setIsBeingAppliedAction.Invoke(false);
		}
	}

	/// <summary>
	/// Test mode on either side leaves the position untouched, and so does any combination that is
	/// already allowed, so valid pairs are never disturbed.
	/// </summary>
	public static void ApplyRule(EnvironmentName otherSideEnvironment, IAdjustment<EnvironmentName> thisSideEnvironmentAdjustment, IEnvironmentsFeature environmentsFeature, IReadOnlyAdjustment<EnvironmentName> otherSideEnvironmentAdjustment, Func<bool> isInTestMode, Func<bool> isOtherSideInTestMode)
	{
		if (isInTestMode() || isOtherSideInTestMode() || CurrentCombinationIsValid(thisSideEnvironmentAdjustment.Position, otherSideEnvironment))
		{
			return;
		}

		// Telecoil on the other side pulls this side into the telephone family, streaming is
		// matched by stream source, and everything else falls to the default rule.
		switch (otherSideEnvironment.EnvironmentType)
		{
			case EnvironmentType.Telecoil:
				ApplyTelephoneOffsetsRule(thisSideEnvironmentAdjustment, environmentsFeature);
				break;
			case EnvironmentType.Streaming:
				ApplyReceiveStreamingOffsetsRule(thisSideEnvironmentAdjustment, otherSideEnvironment);
				break;
			case EnvironmentType.General:
			default:
				ApplyDefaultRule(thisSideEnvironmentAdjustment, otherSideEnvironmentAdjustment.Position);
				break;
		}
	}

	/// <summary>
	/// The check is symmetric: each mixed pairing is tested in both directions because either side
	/// may be the one that changed.
	/// </summary>
	private static bool CurrentCombinationIsValid(EnvironmentName thisSideEnvironment, EnvironmentName otherSideEnvironment)
	{
		var thisEnvType = thisSideEnvironment.EnvironmentType;
		var otherEnvType = otherSideEnvironment.EnvironmentType;

		return thisSideEnvironment == otherSideEnvironment ||
			(thisEnvType == EnvironmentType.Telephone && otherEnvType == EnvironmentType.Telecoil) || // Allowed telecoil sync with telephone.  An AutomaticTelecoil environment will default to Telecoil so telephone works with those too.
			(otherEnvType == EnvironmentType.Telephone && thisEnvType == EnvironmentType.Telecoil) || // Need to check both places for telecoil.
			(thisSideEnvironment.IsTelecoilWithoutLoopEnvironment && otherSideEnvironment.IsReceiveStreamingFromNonAcoustic) || // Telecoil sync with streaming from telecoil sources like DAI or (future) FM.
			(otherSideEnvironment.IsTelecoilWithoutLoopEnvironment && thisSideEnvironment.IsReceiveStreamingFromNonAcoustic) || // Need to check both places for non-acoustic streaming sources.
			((thisSideEnvironment == EnvironmentName.Telephone || thisSideEnvironment == EnvironmentName.AutomaticTelephone) && otherSideEnvironment.IsReceiveStreamingFromAcoustic) || // Acoustic telephone with bluetooth.
			((otherSideEnvironment == EnvironmentName.Telephone || otherSideEnvironment == EnvironmentName.AutomaticTelephone) && thisSideEnvironment.IsReceiveStreamingFromAcoustic); // Check both directions because sync is not aware which side has telephone set.
	}

	private static void ApplyTelephoneOffsetsRule(IAdjustment<EnvironmentName> thisSideEnvironmentAdjustment, IEnvironmentsFeature environmentsFeature)
	{
		// The name reads the other way round: this is true only when no preset on this side is an
		// automatic environment.
		var isATSupported = !environmentsFeature.FeaturePresets.Any(x => x.Environment.Position.IsAutomaticEnvironment);

		// turn on telephone/tele. Prefer Automatic if supported.
		if (!isATSupported || !thisSideEnvironmentAdjustment.TrySetPosition(EnvironmentName.AutomaticTelecoil))
		{
			// The fallback order is AutomaticTelecoil, Telecoil, AutomaticTelephone, then plain
			// Telephone, and the last is assigned directly without any TrySetPosition check.
			if (!thisSideEnvironmentAdjustment.TrySetPosition(EnvironmentName.Telecoil))
			{
				if (!isATSupported || !thisSideEnvironmentAdjustment.TrySetPosition(EnvironmentName.AutomaticTelephone))
				{
					thisSideEnvironmentAdjustment.Position = EnvironmentName.Telephone;
				}
			}
		}
	}

	/// <summary>
	/// Non-acoustic streaming is paired with a telecoil-style environment, and acoustic streaming
	/// is paired with a telephone environment.
	/// </summary>
	private static void ApplyReceiveStreamingOffsetsRule(IAdjustment<EnvironmentName> thisSideEnvironmentAdjustment, EnvironmentName otherSideEnvironment)
	{
		if (otherSideEnvironment.IsReceiveStreamingFromNonAcoustic)
		{
			// If requested "feature" is not already on or able to go on...
			if (!thisSideEnvironmentAdjustment.Position.IsTelecoilWithoutLoopEnvironment &&
				!thisSideEnvironmentAdjustment.TrySetPosition(EnvironmentName.AutomaticTelecoil))
			{
				// fall back to general telecoil world.
				thisSideEnvironmentAdjustment.Position = EnvironmentName.Telecoil;
			}
		}
		else if (thisSideEnvironmentAdjustment.Position != EnvironmentName.Telephone && thisSideEnvironmentAdjustment.Position != EnvironmentName.AutomaticTelephone &&
			!thisSideEnvironmentAdjustment.TrySetPosition(EnvironmentName.AutomaticTelephone))
		{
			// Normally shouldn't need this anymore due to all the environments on the same side having stream synchronized
			// but if we make that behavior optional, may matter again.  Falling thru to here, even if otherside is not
			// actively streaming works to "leave telephone on in any programs that may do audio streaming inputs" (like Android BT A2DP).
			// In android 10, BT for calling and BT to play music/etc are specified as two separate profiles so calling BT (HFP) does not
			// continue to receive A2DP audio streaming, it is an either/or decision.  Therefore, no confusion when using both telephone and
			// streaming at the same time, we are limited to acoustic telephone (or telecoil).

			thisSideEnvironmentAdjustment.Position = EnvironmentName.Telephone;
		}
	}

	/// <summary>
	/// The earlier branches only choose a fallback; the final TrySetPosition still overrides it
	/// whenever the other side's environment exists on this side.
	/// </summary>
	private static void ApplyDefaultRule(IAdjustment<EnvironmentName> thisSideEnvironmentAdjustment, EnvironmentName otherSideEnvironment)
	{
		var pos = thisSideEnvironmentAdjustment.Position;
		var posMap = thisSideEnvironmentAdjustment.PositionMap;

		// default means this side has to get back to "normal" offset if possible.
		if (otherSideEnvironment == EnvironmentName.TelecoilLoop && !posMap.ContainsPosition(EnvironmentName.TelecoilLoop))
		{
			// No tele/loop available, so go to "off".
			thisSideEnvironmentAdjustment.Position = EnvironmentName.Normal;
		}
		else if (otherSideEnvironment.IsAutomaticEnvironment && pos != otherSideEnvironment && posMap.ContainsPosition(EnvironmentName.NormalOffsetMinus40db) &&
			pos?.EnvironmentType != EnvironmentType.General)
		{
			// A side that is already in a General environment keeps it; only a non-General side
			// steps down to the -40 dB normal offset.
			thisSideEnvironmentAdjustment.Position = EnvironmentName.NormalOffsetMinus40db;
		}
		else if (otherSideEnvironment.EnvironmentType == EnvironmentType.Streaming && otherSideEnvironment != EnvironmentName.Telephone)
		{
			// Streaming synchronization matches (like AT).  -40 in streaming is not "invalid" but it also is not very useful and confuses users.
			thisSideEnvironmentAdjustment.Position = EnvironmentName.NormalOffsetMinus40db;
		}

		// Calling TrySetPosition last means a matching environment always wins over the fallbacks
		// set above.
		thisSideEnvironmentAdjustment.TrySetPosition(otherSideEnvironment); // Will do nothing if otherside environment does not work here.
	}
}
}
