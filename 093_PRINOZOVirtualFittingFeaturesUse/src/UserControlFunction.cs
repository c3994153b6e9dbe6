/*
 * Defines the fixed set of functions a user control gesture can be assigned, each a shared static
 * instance built from its own name string through the string-enumeration base. The values fall
 * into families (volume, tinnitus, balance, accessory volume) with plain, sprinkler and
 * composite-direction variants. UserControlFunctionExtensions classifies them by comparing against
 * these instances, so a new value has to be added to the matching checks there before any category
 * recognises it.
 */
using PRINOZO.Common.ComponentFramework.Data;

namespace PRINOZO.VirtualFitting.Features.UserControls
{
    /// <summary>
    ///     A string enumeration containing the possible Virtual Fitting user control functions.
    /// </summary>
    public class UserControlFunction : StringEnumerationBase<UserControlFunction>
    {
        #region Constructors

        /// <summary>
        ///     Constructs this instance with the specified function name.
        /// </summary>
        public UserControlFunction(string function) : base(function)
        {
        }

        /// <summary>
        /// Builds a value with no name; every static value below uses the string constructor
        /// instead.
        /// </summary>
        public UserControlFunction() { }

        #endregion

        #region Methods and Properties

        #region Disabled

        /// <summary>
        /// IsDisabled accepts only this value, and IsEligibleForE2E always rejects it.
        /// </summary>
        public static UserControlFunction Disabled { get; } = new UserControlFunction("Disabled");

        #endregion

        #region Memory

        /// <summary>
        /// Belongs to no family, so both sprinkler conversions return it unchanged.
        /// </summary>
        public static UserControlFunction Memory { get; } = new UserControlFunction("Memory");

        #endregion

        #region Volume

        /// <summary>
        /// ToSprinklerDecrease maps plain volume to VolumeSprinklerDecrease and ToSprinklerIncrease
        /// maps it to VolumeSprinklerIncrease, but no composite-direction check counts it.
        /// </summary>
        public static UserControlFunction Volume { get; } = new UserControlFunction("Volume");

        #endregion

        #region VolumeSprinklerDecrease

        /// <summary>
        /// Listed in SprinklerFunctions and reported by IsSprinklerDecrease.
        /// </summary>
        public static UserControlFunction VolumeSprinklerDecrease { get; } = new UserControlFunction("VolumeSprinklerDecrease");

        #endregion

        #region VolumeSprinklerIncrease

        public static UserControlFunction VolumeSprinklerIncrease { get; } = new UserControlFunction("VolumeSprinklerIncrease");

        #endregion

        #region VolumeRightRaiseLeftLower

        /// <summary>
        /// A binaural composite direction, so when the forced-on list is non-empty,
        /// ShouldE2EBeForcedOn returns true for it whatever the list holds.
        /// </summary>
        public static UserControlFunction VolumeRightRaiseLeftLower { get; } = new UserControlFunction("VolumeRightRaiseLeftLower");

        #endregion

        #region VolumeLeftRaiseRightLower

        public static UserControlFunction VolumeLeftRaiseRightLower { get; } = new UserControlFunction("VolumeLeftRaiseRightLower");

        #endregion

        #region VolumeUpDown

        /// <summary>
        /// A same-side composite direction; unlike the binaural pair, it is forced on only when its
        /// type appears in the forced-on list.
        /// </summary>
        public static UserControlFunction VolumeUpDown { get; } = new UserControlFunction("VolumeUpDown");

        #endregion

        #region VolumeDownUp

        public static UserControlFunction VolumeDownUp { get; } = new UserControlFunction("VolumeDownUp");

        #endregion

        #region Tinnitus

        /// <summary>
        /// Plain tinnitus; IsTinnitusLevelControl covers it together with its six variants below.
        /// </summary>
        public static UserControlFunction Tinnitus { get; } = new UserControlFunction("Tinnitus");

        #endregion
        #region TinnitusSprinklerDecrease

        public static UserControlFunction TinnitusSprinklerDecrease { get; } = new UserControlFunction("TinnitusSprinklerDecrease");

        #endregion

        #region TinnitusSprinklerIncrease

        public static UserControlFunction TinnitusSprinklerIncrease { get; } = new UserControlFunction("TinnitusSprinklerIncrease");

        #endregion

        #region TinnitusRightRaiseLeftLower

        /// <summary>
        /// A binaural composite tinnitus direction, so IsBinauralCompositeDirection also counts it.
        /// </summary>
        public static UserControlFunction TinnitusRightRaiseLeftLower { get; } = new UserControlFunction("TinnitusRightRaiseLeftLower");

        #endregion

        #region TinnitusLeftRaiseRightLower

        public static UserControlFunction TinnitusLeftRaiseRightLower { get; } = new UserControlFunction("TinnitusLeftRaiseRightLower");

        #endregion

        #region TinnitusUpDown

        /// <summary>
        /// A same-side composite tinnitus direction, paired with TinnitusDownUp.
        /// </summary>
        public static UserControlFunction TinnitusUpDown { get; } = new UserControlFunction("TinnitusUpDown");

        #endregion

        #region TinnitusDownUp

        public static UserControlFunction TinnitusDownUp { get; } = new UserControlFunction("TinnitusDownUp");

        #endregion

        #region Balance

        /// <summary>
        /// Balance has no increase variant: ToSprinklerDecrease maps it to BalanceSprinkler, while
        /// ToSprinklerIncrease returns it unchanged.
        /// </summary>
        public static UserControlFunction Balance { get; } = new UserControlFunction("Balance");

        #endregion

        #region BalanceBinaural

        /// <summary>
        /// The only balance value counted as a composite direction, and it is a binaural one.
        /// </summary>
        public static UserControlFunction BalanceBinaural { get; } = new UserControlFunction("BalanceBinaural");

        #endregion

        #region BalanceSprinkler

        /// <summary>
        /// Counted by IsSprinkler and IsSprinklerDecrease but not by IsSprinklerIncrease.
        /// </summary>
        public static UserControlFunction BalanceSprinkler { get; } = new UserControlFunction("BalanceSprinkler");

        #endregion

        #region Mute

        public static UserControlFunction Mute { get; } = new UserControlFunction("Mute");

        #endregion

        #region PowerOff

        /// <summary>
        /// IsEligibleForE2E rejects this only when the firmware platform number is below 11.
        /// </summary>
        public static UserControlFunction PowerOff { get; } = new UserControlFunction("PowerOff");

        #endregion

        #region AccessoryStreamStartStop

        /// <summary>
        /// Belongs to no family despite its accessory name; IsAccessoryVolume does not include it.
        /// </summary>
        public static UserControlFunction AccessoryStreamStartStop { get; } = new UserControlFunction("AccessoryStreamStartStop");

        #endregion

        #region AccessoryVolume

        public static UserControlFunction AccessoryVolume { get; } = new UserControlFunction("AccessoryVolume");

        #endregion

        #region AccessoryVolumeSprinklerDecrease

        public static UserControlFunction AccessoryVolumeSprinklerDecrease { get; } = new UserControlFunction("AccessoryVolumeSprinklerDecrease");

        #endregion

        #region AccessoryVolumeSprinklerIncrease

        public static UserControlFunction AccessoryVolumeSprinklerIncrease { get; } = new UserControlFunction("AccessoryVolumeSprinklerIncrease");

        #endregion

        #region AccessoryVolumeRightRaiseLeftLower

        /// <summary>
        /// Matched by the accessory checks and also by IsBinauralCompositeVolumeControlDirection,
        /// even though IsVolumeControl excludes it.
        /// </summary>
        public static UserControlFunction AccessoryVolumeRightRaiseLeftLower { get; } = new UserControlFunction("AccessoryVolumeRightRaiseLeftLower");

        #endregion

        #region AccessoryVolumeLeftRaiseRightLower

        public static UserControlFunction AccessoryVolumeLeftRaiseRightLower { get; } = new UserControlFunction("AccessoryVolumeLeftRaiseRightLower");

        #endregion

        #region AccessoryVolumeUpDown

        /// <summary>
        /// Likewise matched by IsSameSideCompositeVolumeControlDirection as well as by the
        /// accessory same-side check.
        /// </summary>
        public static UserControlFunction AccessoryVolumeUpDown { get; } = new UserControlFunction("AccessoryVolumeUpDown");

        #endregion

        #region AccessoryVolumeDownUp

        public static UserControlFunction AccessoryVolumeDownUp { get; } = new UserControlFunction("AccessoryVolumeDownUp");

        #endregion

        #region ManualAlert

        public static UserControlFunction ManualAlert { get; } = new UserControlFunction("ManualAlert");

        #endregion

        #region PersonalVoiceAssistant

        /// <summary>
        /// Never eligible for ear-to-ear changes, like Disabled.
        /// </summary>
        public static UserControlFunction PersonalVoiceAssistant { get; } = new UserControlFunction("PersonalVoiceAssistant");

        #endregion

        #region AdaptiveTuning

        public static UserControlFunction AdaptiveTuning { get; } = new UserControlFunction("AdaptiveTuning");

        #endregion

        #region OfflineMode

        public static UserControlFunction OfflineMode { get; } = new UserControlFunction("OfflineMode");

        #endregion

        #endregion
    }
}
