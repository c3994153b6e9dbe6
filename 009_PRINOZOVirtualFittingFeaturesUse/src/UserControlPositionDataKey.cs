using PRINOZO.Common.ComponentFramework.Data;
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;

namespace PRINOZO.VirtualFitting.Features.UserControls.Implementation;

/// <summary>
/// Strongly typed alternative to <see cref="string"/>.
/// </summary>
public class UserControlPositionDataKey : StringEnumerationBase<UserControlPositionDataKey>
{
    #region Static

    /// <summary>
    /// Each key's Name is the string passed here. The derived holder, hearing-aid and receiver keys
    /// are built from it, so renaming one changes the keys it matches.
    /// </summary>
    public static UserControlPositionDataKey ShortPress { get; } = new UserControlPositionDataKey("ShortPress");

    public static UserControlPositionDataKey ExtendedPress { get; } = new UserControlPositionDataKey("ExtendedPress");

    public static UserControlPositionDataKey ExtendedPressHold { get; } = new UserControlPositionDataKey("ExtendedPressHold");

    public static UserControlPositionDataKey ExtendedPressRelease { get; } = new UserControlPositionDataKey("ExtendedPressRelease");

    public static UserControlPositionDataKey ShortPressUp { get; } = new UserControlPositionDataKey("ShortPressUp");

    public static UserControlPositionDataKey ExtendedPressUp { get; } = new UserControlPositionDataKey("ExtendedPressUp");

    public static UserControlPositionDataKey ExtendedPressHoldUp { get; } = new UserControlPositionDataKey("ExtendedPressHoldUp");

    public static UserControlPositionDataKey ExtendedPressReleaseUp { get; } = new UserControlPositionDataKey("ExtendedPressReleaseUp");

    public static UserControlPositionDataKey ShortPressDown { get; } = new UserControlPositionDataKey("ShortPressDown");

    public static UserControlPositionDataKey ExtendedPressDown { get; } = new UserControlPositionDataKey("ExtendedPressDown");

    public static UserControlPositionDataKey ExtendedPressHoldDown { get; } = new UserControlPositionDataKey("ExtendedPressHoldDown");

    public static UserControlPositionDataKey ExtendedPressReleaseDown { get; } = new UserControlPositionDataKey("ExtendedPressReleaseDown");

    public static UserControlPositionDataKey Tap { get; } = new UserControlPositionDataKey("Tap");

    public static UserControlPositionDataKey Rotate1 { get; } = new UserControlPositionDataKey("Rotate1");

    public static UserControlPositionDataKey Rotate2 { get; } = new UserControlPositionDataKey("Rotate2");

    public static UserControlPositionDataKey ShortPressUpTransmitter { get; } = new UserControlPositionDataKey("ShortPressUpTransmitter");

    public static UserControlPositionDataKey ExtendedPressUpTransmitter { get; } = new UserControlPositionDataKey("ExtendedPressUpTransmitter");

    public static UserControlPositionDataKey ExtendedPressHoldUpTransmitter { get; } = new UserControlPositionDataKey("ExtendedPressHoldUpTransmitter");

    public static UserControlPositionDataKey ExtendedPressReleaseUpTransmitter { get; } = new UserControlPositionDataKey("ExtendedPressReleaseUpTransmitter");

    public static UserControlPositionDataKey ShortPressDownTransmitter { get; } = new UserControlPositionDataKey("ShortPressDownTransmitter");

    public static UserControlPositionDataKey ExtendedPressDownTransmitter { get; } = new UserControlPositionDataKey("ExtendedPressDownTransmitter");

    public static UserControlPositionDataKey ExtendedPressHoldDownTransmitter { get; } = new UserControlPositionDataKey("ExtendedPressHoldDownTransmitter");

    public static UserControlPositionDataKey ExtendedPressReleaseDownTransmitter { get; } = new UserControlPositionDataKey("ExtendedPressReleaseDownTransmitter");

    /// <summary>
    /// The DisableOfflineMode variants are counted as extended presses by
    /// IsExtendedPressGestureKey. Their transmitter forms contain "Transmitter", so they are also
    /// transmitter-specific.
    /// </summary>
    public static UserControlPositionDataKey ExtendedPressDisableOfflineMode { get; } = new UserControlPositionDataKey("ExtendedPressDisableOfflineMode");

    public static UserControlPositionDataKey ExtendedPressDisableOfflineModeTransmitter { get; } = new UserControlPositionDataKey("ExtendedPressDisableOfflineModeTransmitter");

    public static UserControlPositionDataKey ExtendedPressDownDisableOfflineMode { get; } = new UserControlPositionDataKey("ExtendedPressDownDisableOfflineMode");

    public static UserControlPositionDataKey ExtendedPressDownDisableOfflineModeTransmitter { get; } = new UserControlPositionDataKey("ExtendedPressDownDisableOfflineModeTransmitter");

    public static UserControlPositionDataKey ExtendedPressUpDisableOfflineMode { get; } = new UserControlPositionDataKey("ExtendedPressUpDisableOfflineMode");

    /// <summary>
    /// The name lacks "Mode", unlike its siblings. It still contains "Transmitter" and is listed
    /// among the extended press keys.
    /// </summary>
    public static UserControlPositionDataKey ExtendedPressUpDisableOfflineTransmitter { get; } = new UserControlPositionDataKey("ExtendedPressUpDisableOfflineTransmitter");

    public static UserControlPositionDataKey TapTransmitter { get; } = new UserControlPositionDataKey("TapTransmitter");

    public static UserControlPositionDataKey LongPress { get; } = new UserControlPositionDataKey("LongPress");

    public static UserControlPositionDataKey LongPressUp { get; } = new UserControlPositionDataKey("LongPressUp");

    public static UserControlPositionDataKey LongPressDown { get; } = new UserControlPositionDataKey("LongPressDown");

    /// <summary>
    /// Lists all 33 static keys exactly once, in a fixed order that is not the declaration order. A
    /// new key must be added here as well, or enumerations of all keys will skip it.
    /// </summary>
    public static IEnumerable<UserControlPositionDataKey> AllKeys
    {
        get
        {
            yield return ShortPress;
            yield return ExtendedPress;
            yield return ExtendedPressDisableOfflineMode;
            yield return ExtendedPressHold;
            yield return ExtendedPressRelease;
            yield return ShortPressUp;
            yield return ExtendedPressUp;
            yield return ExtendedPressUpDisableOfflineMode;
            yield return ExtendedPressHoldUp;
            yield return ExtendedPressReleaseUp;
            yield return ShortPressDown;
            yield return ExtendedPressDown;
            yield return ExtendedPressDownDisableOfflineMode;
            yield return ExtendedPressHoldDown;
            yield return ExtendedPressReleaseDown;
            yield return Tap;
            yield return Rotate1;
            yield return Rotate2;
            // Transmitter keys follow all the non-transmitter ones; the long press keys come last.
            yield return ShortPressUpTransmitter;
            yield return ShortPressDownTransmitter;
            yield return ExtendedPressUpTransmitter;
            yield return ExtendedPressUpDisableOfflineTransmitter;
            yield return ExtendedPressDownTransmitter;
            yield return ExtendedPressDownDisableOfflineModeTransmitter;
            yield return ExtendedPressHoldUpTransmitter;
            yield return ExtendedPressHoldDownTransmitter;
            yield return ExtendedPressReleaseUpTransmitter;
            yield return ExtendedPressReleaseDownTransmitter;
            yield return ExtendedPressDisableOfflineModeTransmitter;
            yield return TapTransmitter;
            yield return LongPress;
            yield return LongPressUp;
            yield return LongPressDown;
        }
    }
    #endregion Static

    /// <summary>
    /// Initializes a new instance of the <see cref="UserControlPositionDataKey"/> class.
    /// </summary>
    public UserControlPositionDataKey() : base()
    {
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="UserControlPositionDataKey"/> class.
    /// </summary>
    /// <param name="name">The name.</param>
    public UserControlPositionDataKey(string name) : base(name)
    {
    }

    /// <summary>
    /// Gets the key of the parameter holder to use to apply the gesture's onboard parameters to the hearing aid
    /// </summary>
    public string ParameterHolderKey => FormattableString.Invariant($"Private{Name}ParameterHolder");

    /// <summary>
    /// Gets the key used to validate the gesture's onboard parameters are the hearing aid's onboard parameters
    /// </summary>
    public string HearingAidKey => FormattableString.Invariant($"{Name}HearingAid");

    /// <summary>
    /// Gets the key used to validate the gesture's onboard parameters are the receiver's onboard parameters
    /// </summary>
    public string ReceiverKey => FormattableString.Invariant($"{Name}Receiver");

    /// <summary>
    /// Gets the key used to validate the gesture's onboard parameters are the transmitter's onboard parameters
    /// </summary>
    public string TransmitterKey => Name;

    /// <summary>
    /// Gets the melverex key for the specified CROS type
    /// </summary>
    /// <param name="crosType">The desired CROS type of the melverex data</param>
    public string GetMelverexKeyForCrosType(CrosDeviceType crosType) => crosType switch
    {
        CrosDeviceType.Receiver => ReceiverKey,
        CrosDeviceType.Transmitter => TransmitterKey,
        _ => HearingAidKey,
    };
}

/// <summary>
/// Contains extension methods associated with <see cref="UserControlPositionDataKey"/>.
/// </summary>
public static class UserControlPositionDataKeyExtensions
{
    /// <summary>
    /// Determines whether the specified key is one of the transmitter specific gesture keys.
    /// </summary>
    /// <param name="key">The key.</param>
    /// <returns>
    ///   <c>true</c> if the specified key is a transmitter gesture key; otherwise, <c>false</c>.
    /// </returns>
    public static bool IsTransmitterSpecificGestureKey(this UserControlPositionDataKey key) => key.ToString()!.Contains("Transmitter");

    /// <summary>
    /// Determines whether the specified key is one of the short press gesture keys.
    /// </summary>
    /// <param name="key">The key.</param>
    /// <returns>
    ///   <c>true</c> if the specified key is a short press gesture key; otherwise, <c>false</c>.
    /// </returns>
    public static bool IsShortPressGestureKey(this UserControlPositionDataKey key)
    {
        // These are reference comparisons against the static instances. Only the five short press
        // keys qualify, with or without the transmitter suffix.
        return key == UserControlPositionDataKey.ShortPress ||
               key == UserControlPositionDataKey.ShortPressDown ||
               key == UserControlPositionDataKey.ShortPressUp ||
               key == UserControlPositionDataKey.ShortPressDownTransmitter ||
               key == UserControlPositionDataKey.ShortPressUpTransmitter;
    }

    /// <summary>
    /// Holds all 21 extended press keys, both hold and release forms, with and without the
    /// transmitter suffix. Short press, long press, tap and rotate keys are excluded.
    /// </summary>
    private static readonly HashSet<UserControlPositionDataKey> ExtendedPressGestureKeys = new()
    {
        UserControlPositionDataKey.ExtendedPress,
        UserControlPositionDataKey.ExtendedPressUp,
        UserControlPositionDataKey.ExtendedPressDown,
        UserControlPositionDataKey.ExtendedPressHold,
        UserControlPositionDataKey.ExtendedPressHoldUp,
        UserControlPositionDataKey.ExtendedPressHoldDown,
        UserControlPositionDataKey.ExtendedPressRelease,
        UserControlPositionDataKey.ExtendedPressReleaseUp,
        UserControlPositionDataKey.ExtendedPressReleaseDown,
        UserControlPositionDataKey.ExtendedPressDisableOfflineMode,
        UserControlPositionDataKey.ExtendedPressUpDisableOfflineMode,
        UserControlPositionDataKey.ExtendedPressDownDisableOfflineMode,
        UserControlPositionDataKey.ExtendedPressUpTransmitter,
        UserControlPositionDataKey.ExtendedPressUpDisableOfflineTransmitter,
        UserControlPositionDataKey.ExtendedPressDownTransmitter,
        UserControlPositionDataKey.ExtendedPressDownDisableOfflineModeTransmitter,
        UserControlPositionDataKey.ExtendedPressHoldUpTransmitter,
        UserControlPositionDataKey.ExtendedPressHoldDownTransmitter,
        UserControlPositionDataKey.ExtendedPressReleaseUpTransmitter,
        UserControlPositionDataKey.ExtendedPressReleaseDownTransmitter,
        UserControlPositionDataKey.ExtendedPressDisableOfflineModeTransmitter,
    };

    /// <summary>
    /// Determines whether the specified key is one of the extended press gesture keys.
    /// </summary>
    /// <param name="key">The key.</param>
    /// <returns>
    ///   <c>true</c> if the specified key is an extended press gesture key; otherwise, <c>false</c>.
    /// </returns>
    public static bool IsExtendedPressGestureKey(this UserControlPositionDataKey key) => ExtendedPressGestureKeys.Contains(key);

    /// <summary>
    /// Determines whether the specified key is one of the tap gesture keys.
    /// </summary>
    /// <param name="key">The key.</param>
    /// <returns>
    ///   <c>true</c> if the specified key is a tap gesture key; otherwise, <c>false</c>.
    /// </returns>
    public static bool IsTapGestureKey(this UserControlPositionDataKey key) => key == UserControlPositionDataKey.Tap || key == UserControlPositionDataKey.TapTransmitter;

    /// <summary>
    /// Determines whether the specified key is one of the rotate gesture keys.
    /// </summary>
    /// <param name="key">The key.</param>
    /// <returns>
    ///   <c>true</c> if the specified key is a rotate gesture key; otherwise, <c>false</c>.
    /// </returns>
    public static bool IsRotateGestureKey(this UserControlPositionDataKey key) => key == UserControlPositionDataKey.Rotate1 || key == UserControlPositionDataKey.Rotate2;
}
