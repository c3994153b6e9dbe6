/*
 * Sorts a user control function into a coarse kind. It asks the predicate extensions of
 * UserControlFunction one after another in a fixed order and returns the kind of the first one
 * that matches, or None when nothing matches.
 */
namespace PRINOZO.VirtualFitting.Features.UserControls
{
    public static class UserControlFunctionTypeExtensions
    {
        /// <summary>
        /// The kind of a function: the functions that the extensions of <see cref="UserControlFunction"/> group
        /// together (all volume directions, all tinnitus directions, ...) are of one kind.
        /// </summary>
        public static UserControlFunctionType ToUserControlFunctionType(this UserControlFunction function)
        {
            // A null function is treated like a disabled one, so callers get Disabled instead of
            // an exception. This check runs first, so a disabled function is never classified by
            // any later predicate.
            if (function == null || function.IsDisabled())
                return UserControlFunctionType.Disabled;
            // The first match wins. If a function satisfied two of these predicates, the earlier
            // check would decide its kind, so reordering these lines can change results.
            if (function.IsMemoryChange())
                return UserControlFunctionType.Memory;
            if (function.IsVolumeControl())
                return UserControlFunctionType.Volume;
            if (function.IsTinnitusLevelControl())
                return UserControlFunctionType.Tinnitus;
            if (function.IsBalanceControl())
                return UserControlFunctionType.Balance;
            if (function.IsMuteToggle())
                return UserControlFunctionType.Mute;
            if (function.IsPowerOff())
                return UserControlFunctionType.PowerOff;
            if (function.IsAccessoryStreamStartStop())
                return UserControlFunctionType.AccessoryStream;
            if (function.IsAccessoryVolume())
                return UserControlFunctionType.AccessoryVolume;
            if (function.IsManualEmergencyAlert())
                return UserControlFunctionType.ManualAlert;
            if (function.IsPersonalVoiceAssistant())
                return UserControlFunctionType.PersonalVoiceAssistant;
            if (function.IsAdaptiveTuningAssistant())
                return UserControlFunctionType.TuningAssistant;
            if (function.IsOfflineMode())
                return UserControlFunctionType.OfflineMode;
            // None differs from Disabled: it means a non-null, enabled function that none of the
            // predicates recognised.
            return UserControlFunctionType.None;
        }
    }
}
