/*
 * Sets the ear-to-ear coil and phone-streaming microphone attenuation from the current environment
 * and the touch-tone-on-demand flag, and can mirror the result to the other side. Apply decides
 * whether an update is required. If one is required, it enables the adjustment and recomputes it,
 * copying the value to the other side when linked. Otherwise, for a local change, it sets the
 * adjustment to MicrophoneOff and disables it. The other side is linked and unlinked through
 * SetOtherSide and ClearOtherSide, and both references stay null until SetOtherSide is called.
 */
using PRINOZO.Common.Extensions.System;
using PRINOZO.VirtualFitting.ComponentFramework.Data;
using PRINOZO.VirtualFitting.Features.Framework;
using PRINOZO.VirtualFitting.Features.Framework.Adjustments;
using PRINOZO.VirtualFitting.Features.Framework.MirrorChangesSuppression;

namespace PRINOZO.VirtualFitting.Features.AudioInput.Implementation;

public class Ear2EarCoilAndPhoneStreamingMicrophoneAttenuationDependsOnEnvironmentAndT2Rule 
{
    private IAudioInputFeaturePreset _otherSideAudioInputFeaturePreset;
    private IAdjustment<EnvironmentName> _otherSideEnvironmentAdjustment;
    private readonly IMirrorChangesSuppressor _mirrorChangesSuppressor;
    private readonly IAdjustment<TelecoilAndMicrophoneAttenuationLevel> _ear2EarCoilAndPhoneStreamingMicrophoneAttenuation;
    private readonly IReadOnlyAdjustment<bool> _isTouchToneOnDemandEnabled;
    private readonly IReadOnlyAdjustment<EnvironmentName> _environment;

    public Ear2EarCoilAndPhoneStreamingMicrophoneAttenuationDependsOnEnvironmentAndT2Rule(IAdjustment<TelecoilAndMicrophoneAttenuationLevel> ear2EarCoilAndPhoneStreamingMicrophoneAttenuation, 
        IReadOnlyAdjustment<EnvironmentName> environment, IReadOnlyAdjustment<bool> isTouchToneOnDemandEnabled, 
        IMirrorChangesSuppressor mirrorChangesSuppressor)
    {
        // The attenuation and environment adjustments are required. The touch-tone flag may be
        // null, which the update treats as off.
        ear2EarCoilAndPhoneStreamingMicrophoneAttenuation.ThrowIfNull(nameof(ear2EarCoilAndPhoneStreamingMicrophoneAttenuation));
        environment.ThrowIfNull(nameof(environment));
        _ear2EarCoilAndPhoneStreamingMicrophoneAttenuation = ear2EarCoilAndPhoneStreamingMicrophoneAttenuation;
        _isTouchToneOnDemandEnabled = isTouchToneOnDemandEnabled;
        _environment = environment;
        _mirrorChangesSuppressor = mirrorChangesSuppressor;
    }

    public void SetOtherSide(IAudioInputFeaturePreset otherSideAudioInputFeaturePreset, IAdjustment<EnvironmentName> otherSideEnvironmentAdjustment)
    {
        _otherSideAudioInputFeaturePreset = otherSideAudioInputFeaturePreset;
        _otherSideEnvironmentAdjustment = otherSideEnvironmentAdjustment;
    }
    
    public void ClearOtherSide()
    {
        _otherSideAudioInputFeaturePreset = null;
        _otherSideEnvironmentAdjustment = null;
    }

    public void Apply(bool isDeserializing, PositionChangedEventArgs<EnvironmentName> environmentChangedEventArgs = null, 
        bool isOtherSideEnvironmentChanged = false, bool isPiccolo = false)
    {
        // On Piccolo, a switch to Mute leaves the attenuation and its enabled state unchanged.
        if (environmentChangedEventArgs?.NewPosition == EnvironmentName.Mute && isPiccolo)
        {
            return;
        }
        
        if (IsUpdateOfMicrophoneAttenuationRequiredForEnvironmentChange(environmentChangedEventArgs, isOtherSideEnvironmentChanged))
        {
            // While deserializing, the loaded value is kept and not recomputed.
            if (isDeserializing)
            {
                return;
            }
            
            _ear2EarCoilAndPhoneStreamingMicrophoneAttenuation.Enabled = true;
            UpdateEar2EarCoilAndPhoneStreamingMicrophoneAttenuation(_ear2EarCoilAndPhoneStreamingMicrophoneAttenuation, _environment,  _isTouchToneOnDemandEnabled);

            // The value is mirrored only when the other side is linked, this side's environment is
            // not Music, and mirroring is not suppressed.
            if (_otherSideAudioInputFeaturePreset != null && _environment.Position.EnvironmentType != EnvironmentType.Music && !_mirrorChangesSuppressor.AreMirrorChangesSuppressed)
            {
                UpdateEar2EarCoilAndPhoneStreamingMicrophoneAttenuation(_otherSideAudioInputFeaturePreset.Ear2EarCoilAndPhoneStreamingMicrophoneAttenuation, _environment, _isTouchToneOnDemandEnabled);
            }
            return;
        }

        // The disable branch has no deserialization check. A local change away from telecoil or
        // receive streaming therefore resets the adjustment to MicrophoneOff and disables it even
        // while loading. Other-side changes never disable it.
        if (!isOtherSideEnvironmentChanged && _ear2EarCoilAndPhoneStreamingMicrophoneAttenuation.Enabled)
        {
            _ear2EarCoilAndPhoneStreamingMicrophoneAttenuation.Position = TelecoilAndMicrophoneAttenuationLevel.MicrophoneOff;
            _ear2EarCoilAndPhoneStreamingMicrophoneAttenuation.Enabled = false;
        }
    }
    
    private static void UpdateEar2EarCoilAndPhoneStreamingMicrophoneAttenuation(IAdjustment<TelecoilAndMicrophoneAttenuationLevel> ear2EarCoilAndPhoneStreamingMicrophoneAttenuation, IReadOnlyAdjustment<EnvironmentName> environment,
        IReadOnlyAdjustment<bool> isTouchToneOnDemandEnabled)
    {
        // A disabled adjustment, including the other side's, keeps its position.
        if (ear2EarCoilAndPhoneStreamingMicrophoneAttenuation is null || !ear2EarCoilAndPhoneStreamingMicrophoneAttenuation.Enabled)
        {
            return;
        }
        
        if (environment.Position.EnvironmentType == EnvironmentType.Music)
        {
            ear2EarCoilAndPhoneStreamingMicrophoneAttenuation.Position = TelecoilAndMicrophoneAttenuationLevel.MicrophoneOff;
        }
        else
        {
            // Touch tone on gives MicrophoneOnWith0dB; off or a null flag gives MicrophoneOff.
            ear2EarCoilAndPhoneStreamingMicrophoneAttenuation.Position = isTouchToneOnDemandEnabled?.Position == true 
                ? TelecoilAndMicrophoneAttenuationLevel.MicrophoneOnWith0dB 
                : TelecoilAndMicrophoneAttenuationLevel.MicrophoneOff;
        }
    }
    
    private bool IsUpdateOfMicrophoneAttenuationRequiredForEnvironmentChange(PositionChangedEventArgs<EnvironmentName> environmentChangedEventArgs, 
        bool isOtherSideEnvironmentChanged)
    {
        var position = _environment.Position;
        
        if (!isOtherSideEnvironmentChanged)
        {
            // For a local change, a telecoil or receive-streaming environment always requires an
            // update, whatever the event args are.
            if (position.IsTelecoilEnvironment || position.IsReceiveStreaming)
            {
                return true;
            }
        }
        
        if (environmentChangedEventArgs is null)
        {
            return false;
        }

        if (isOtherSideEnvironmentChanged)
        {
            var oldPosition = environmentChangedEventArgs.OldPosition;
            var newPosition = environmentChangedEventArgs.NewPosition;
            // For an other-side change, an update is required only if this side is in a telecoil
            // environment and the other side has just entered receive streaming or a Phone-type
            // environment. For example, the other side moving from a non-streaming environment to
            // a streaming one while this side is on telecoil returns true.
            return _environment.Position.IsTelecoilEnvironment && ((newPosition.IsReceiveStreaming && !oldPosition.IsReceiveStreaming) || 
                                                                   (newPosition.EnvironmentType == EnvironmentType.Phone && oldPosition.EnvironmentType != EnvironmentType.Phone));
        }

        // For a local switch out of telecoil, an update is required only when the old position was
        // a telecoil environment that the other side still has and the new position is
        // NormalOffsetMinus40db. If both sides were in the same telecoil environment and this side
        // moves to NormalOffsetMinus40db, this returns true and the adjustment stays enabled.
        return  _otherSideEnvironmentAdjustment?.Position ==  environmentChangedEventArgs.OldPosition && environmentChangedEventArgs.OldPosition.IsTelecoilEnvironment &&
            environmentChangedEventArgs.NewPosition == EnvironmentName.NormalOffsetMinus40db;
    }
}
