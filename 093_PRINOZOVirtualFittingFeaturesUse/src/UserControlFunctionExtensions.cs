/*
 * Classifies UserControlFunction values into families, sprinkler variants and composite directions
 * by comparing them against the static instances, and converts a function to its sprinkler form.
 * The ear-to-ear rules build on these checks. IsEligibleForE2E filters by function and firmware
 * platform. ShouldE2EBeForcedOn forces binaural composite directions or listed function types.
 * CanE2EBeChangedByUser combines the two. The methods keep no state of their own beyond the fixed
 * SprinklerFunctions array, and a value outside every list yields false or passes through
 * unchanged.
 */
using System.Collections.Generic;
using System.Linq;
using PRINOZO.Common.Definition.FirmwareStructures;

namespace PRINOZO.VirtualFitting.Features.UserControls
{
    public static class UserControlFunctionExtensions
    {
        /// <summary>
        /// The seven values IsSprinkler accepts: the increase and decrease forms for volume,
        /// tinnitus and accessory volume, plus the single BalanceSprinkler.
        /// </summary>
        private static readonly UserControlFunction[] SprinklerFunctions =
            {
                UserControlFunction.VolumeSprinklerDecrease,
                UserControlFunction.VolumeSprinklerIncrease,
                UserControlFunction.BalanceSprinkler,

                UserControlFunction.TinnitusSprinklerDecrease,
                UserControlFunction.TinnitusSprinklerIncrease,

                UserControlFunction.AccessoryVolumeSprinklerDecrease,
                UserControlFunction.AccessoryVolumeSprinklerIncrease
            };

        public static bool IsDisabled(this UserControlFunction function)
        {
            return function == UserControlFunction.Disabled;
        }

        public static bool IsMemoryChange(this UserControlFunction function)
        {
            return function == UserControlFunction.Memory;
        }

        /// <summary>
        /// Seven values: plain, both binaural and same-side directions, and both sprinkler forms;
        /// accessory volume values are handled separately by IsAccessoryVolume.
        /// </summary>
        public static bool IsVolumeControl(this UserControlFunction function)
        {
            return function == UserControlFunction.Volume
                   || function == UserControlFunction.VolumeRightRaiseLeftLower
                   || function == UserControlFunction.VolumeLeftRaiseRightLower
                   || function == UserControlFunction.VolumeDownUp
                   || function == UserControlFunction.VolumeUpDown
                   || function == UserControlFunction.VolumeSprinklerIncrease
                   || function == UserControlFunction.VolumeSprinklerDecrease;
        }

        /// <summary>
        /// Eight values in all, because both helpers below also match the accessory volume
        /// directions; for example, AccessoryVolumeUpDown returns true here although
        /// IsVolumeControl returns false for it.
        /// </summary>
        public static bool IsCompositeVolumeControlDirection(this UserControlFunction function)
        {
            return function.IsBinauralCompositeVolumeControlDirection()
                   || function.IsSameSideCompositeVolumeControlDirection();
        }

        /// <summary>
        /// Four values: the two volume and the two accessory volume raise/lower pairs.
        /// </summary>
        public static bool IsBinauralCompositeVolumeControlDirection(this UserControlFunction function)
        {
            return function == UserControlFunction.VolumeRightRaiseLeftLower
                   || function == UserControlFunction.VolumeLeftRaiseRightLower
                   || function == UserControlFunction.AccessoryVolumeRightRaiseLeftLower
                   || function == UserControlFunction.AccessoryVolumeLeftRaiseRightLower;
        }

        public static bool IsSameSideCompositeVolumeControlDirection(this UserControlFunction function)
        {
            return function == UserControlFunction.VolumeUpDown
                   || function == UserControlFunction.VolumeDownUp
                   || function == UserControlFunction.AccessoryVolumeUpDown
                   || function == UserControlFunction.AccessoryVolumeDownUp;
        }

        public static bool IsTinnitusLevelControl(this UserControlFunction function)
        {
            return function == UserControlFunction.Tinnitus
                   || function == UserControlFunction.TinnitusRightRaiseLeftLower
                   || function == UserControlFunction.TinnitusLeftRaiseRightLower
                   || function == UserControlFunction.TinnitusDownUp
                   || function == UserControlFunction.TinnitusUpDown
                   || function == UserControlFunction.TinnitusSprinklerIncrease
                   || function == UserControlFunction.TinnitusSprinklerDecrease;
        }

        /// <summary>
        /// Four tinnitus directions: two binaural and two same-side.
        /// </summary>
        public static bool IsCompositeTinnitusLevelControlDirection(this UserControlFunction function)
        {
            return function.IsBinauralCompositeTinnitusLevelControlDirection()
                   || function.IsSameSideCompositeTinnitusLevelControlDirection();
        }

        public static bool IsBinauralCompositeTinnitusLevelControlDirection(this UserControlFunction function)
        {
            return function == UserControlFunction.TinnitusRightRaiseLeftLower
                   || function == UserControlFunction.TinnitusLeftRaiseRightLower;
        }

        public static bool IsSameSideCompositeTinnitusLevelControlDirection(this UserControlFunction function)
        {
            return function == UserControlFunction.TinnitusUpDown || function == UserControlFunction.TinnitusDownUp;
        }

        /// <summary>
        /// Three values; there is no same-side balance direction and only one sprinkler value.
        /// </summary>
        public static bool IsBalanceControl(this UserControlFunction function)
        {
            return function == UserControlFunction.Balance
                   || function == UserControlFunction.BalanceBinaural
                   || function == UserControlFunction.BalanceSprinkler;
        }

        public static bool IsBinauralCompositeBalanceControlDirection(this UserControlFunction function)
        {
            return function == UserControlFunction.BalanceBinaural;
        }

        /// <summary>
        /// Only BalanceBinaural qualifies, since balance has no same-side variant.
        /// </summary>
        public static bool IsCompositeBalanceControlDirection(this UserControlFunction function)
        {
            return function.IsBinauralCompositeBalanceControlDirection();
        }

        public static bool IsMuteToggle(this UserControlFunction function)
        {
            return function == UserControlFunction.Mute;
        }

        public static bool IsPowerOff(this UserControlFunction function)
        {
            return function == UserControlFunction.PowerOff;
        }

        public static bool IsAccessoryStreamStartStop(this UserControlFunction function)
        {
            return function == UserControlFunction.AccessoryStreamStartStop;
        }

        /// <summary>
        /// Seven accessory volume values; AccessoryStreamStartStop is not one of them.
        /// </summary>
        public static bool IsAccessoryVolume(this UserControlFunction function)
        {
            return function == UserControlFunction.AccessoryVolume
                   || function == UserControlFunction.AccessoryVolumeRightRaiseLeftLower
                   || function == UserControlFunction.AccessoryVolumeLeftRaiseRightLower
                   || function == UserControlFunction.AccessoryVolumeDownUp
                   || function == UserControlFunction.AccessoryVolumeUpDown
                   || function == UserControlFunction.AccessoryVolumeSprinklerIncrease
                   || function == UserControlFunction.AccessoryVolumeSprinklerDecrease;
        }

        /// <summary>
        /// Four values, and all four also satisfy IsCompositeVolumeControlDirection.
        /// </summary>
        public static bool IsCompositeAccessoryVolumeControlDirection(this UserControlFunction function)
        {
            return function.IsBinauralCompositeAccessoryVolumeControlDirection()
                   || function.IsSameSideCompositeAccessoryVolumeControlDirection();
        }

        public static bool IsBinauralCompositeAccessoryVolumeControlDirection(this UserControlFunction function)
        {
            return function == UserControlFunction.AccessoryVolumeRightRaiseLeftLower
                   || function == UserControlFunction.AccessoryVolumeLeftRaiseRightLower;
        }

        public static bool IsSameSideCompositeAccessoryVolumeControlDirection(this UserControlFunction function)
        {
            return function == UserControlFunction.AccessoryVolumeUpDown
                   || function == UserControlFunction.AccessoryVolumeDownUp;
        }

        public static bool IsManualEmergencyAlert(this UserControlFunction function)
        {
            return function == UserControlFunction.ManualAlert;
        }

        public static bool IsPersonalVoiceAssistant(this UserControlFunction function)
        {
            return function == UserControlFunction.PersonalVoiceAssistant;
        }

        public static bool IsAdaptiveTuningAssistant(this UserControlFunction function)
        {
            return function == UserControlFunction.AdaptiveTuning;
        }

        public static bool IsOfflineMode(this UserControlFunction function)
        {
            return function == UserControlFunction.OfflineMode;
        }

        /// <summary>
        /// Uses the array above instead of chained comparisons; the result equals
        /// IsSprinklerIncrease or IsSprinklerDecrease, since 3 plus 4 values make up the array's 7.
        /// </summary>
        public static bool IsSprinkler(this UserControlFunction function)
        {
            return SprinklerFunctions.Contains(function);
        }

        /// <summary>
        /// Six distinct values: the up/down pairs for volume, tinnitus and accessory volume.
        /// </summary>
        public static bool IsSameSideCompositeDirection(this UserControlFunction function)
        {
            return function.IsSameSideCompositeVolumeControlDirection()
                   || function.IsSameSideCompositeTinnitusLevelControlDirection()
                   || function.IsSameSideCompositeAccessoryVolumeControlDirection();
        }

        /// <summary>
        /// Seven distinct values: two volume, two accessory volume, two tinnitus, and
        /// BalanceBinaural.
        /// </summary>
        public static bool IsBinauralCompositeDirection(this UserControlFunction function)
        {
            return function.IsBinauralCompositeVolumeControlDirection()
                   || function.IsBinauralCompositeTinnitusLevelControlDirection()
                   || function.IsBinauralCompositeAccessoryVolumeControlDirection()
                   || function.IsBinauralCompositeBalanceControlDirection();
        }

        /// <summary>
        /// Thirteen distinct values, the union of the six same-side and seven binaural directions,
        /// so this equals IsSameSideCompositeDirection or IsBinauralCompositeDirection.
        /// </summary>
        public static bool IsCompositeDirection(this UserControlFunction function)
        {
            return function.IsCompositeVolumeControlDirection()
                   || function.IsCompositeTinnitusLevelControlDirection()
                   || function.IsCompositeAccessoryVolumeControlDirection()
                   || function.IsCompositeBalanceControlDirection();
        }

        /// <summary>
        /// Maps any member of a family to that family's decrease form, for example VolumeUpDown to
        /// VolumeSprinklerDecrease and AccessoryVolumeUpDown to AccessoryVolumeSprinklerDecrease.
        /// The four family checks share no values, so their order does not change the result.
        /// </summary>
        public static UserControlFunction ToSprinklerDecrease(this UserControlFunction function)
        {
            if (function.IsVolumeControl())
                return UserControlFunction.VolumeSprinklerDecrease;
            if (function.IsTinnitusLevelControl())
                return UserControlFunction.TinnitusSprinklerDecrease;
            if (function.IsBalanceControl())
                return UserControlFunction.BalanceSprinkler;
            if (function.IsAccessoryVolume())
                return UserControlFunction.AccessoryVolumeSprinklerDecrease;
            // Functions in no family, such as Memory or Disabled, come back unchanged.
            return function;
        }

        /// <summary>
        /// Has no balance branch, so all three balance values come back unchanged; for example,
        /// TinnitusDownUp becomes TinnitusSprinklerIncrease but Balance stays Balance.
        /// </summary>
        public static UserControlFunction ToSprinklerIncrease(this UserControlFunction function)
        {
            if (function.IsVolumeControl())
                return UserControlFunction.VolumeSprinklerIncrease;
            if (function.IsTinnitusLevelControl())
                return UserControlFunction.TinnitusSprinklerIncrease;
            if (function.IsAccessoryVolume())
                return UserControlFunction.AccessoryVolumeSprinklerIncrease;
            return function;
        }

        /// <summary>
        /// Three values; balance contributes none, because BalanceSprinkler counts as a decrease.
        /// </summary>
        public static bool IsSprinklerIncrease(this UserControlFunction function)
        {
            return function == UserControlFunction.VolumeSprinklerIncrease
                   || function == UserControlFunction.TinnitusSprinklerIncrease
                   || function == UserControlFunction.AccessoryVolumeSprinklerIncrease;
        }

        /// <summary>
        /// Four values, including BalanceSprinkler.
        /// </summary>
        public static bool IsSprinklerDecrease(this UserControlFunction function)
        {
            return function == UserControlFunction.VolumeSprinklerDecrease
                   || function == UserControlFunction.TinnitusSprinklerDecrease
                   || function == UserControlFunction.BalanceSprinkler
                   || function == UserControlFunction.AccessoryVolumeSprinklerDecrease;
        }

        /// <summary>
        ///     Returns whether the user control function is eligible for changing the ear-to-ear setting.
        /// </summary>
        public static bool IsEligibleForE2E(this UserControlFunction function,
                                            FirmwareConfigurationVersion fwConfigVersion)
        {
            // PowerOff is rejected on firmware platforms below 11 only.
            if ((int)fwConfigVersion.FirmwarePlatform < 11 && function == UserControlFunction.PowerOff)
                return false;

            // On platform 11 and above, PowerOff passes this check; Disabled and
            // PersonalVoiceAssistant stay ineligible on every platform, while for example Memory
            // is eligible on any platform.
            return function != UserControlFunction.Disabled
                   && function != UserControlFunction.PersonalVoiceAssistant;
        }

        public static bool ShouldE2EBeForcedOn(this UserControlFunction function,
                                               IReadOnlyCollection<UserControlFunctionType> functionsWithE2EForcedOn)
        {
            // A null or empty list turns forcing off entirely, even for binaural composite
            // directions that would otherwise be forced.
            if (functionsWithE2EForcedOn is null || !functionsWithE2EForcedOn.Any())
                return false;
            // With a non-empty list, binaural composite directions are forced on whatever the list
            // contains; any other function is forced on only when its converted type is in the
            // list.
            return function.IsBinauralCompositeDirection() ||
                functionsWithE2EForcedOn.Contains(function.ToUserControlFunctionType());
        }

        /// <summary>
        /// True only for an eligible function that is not forced on; for example, PowerOff on a
        /// platform below 11 is false regardless of the list, and an eligible binaural composite
        /// direction is false whenever the list is non-empty.
        /// </summary>
        public static bool CanE2EBeChangedByUser(this UserControlFunction function,
                                                 FirmwareConfigurationVersion fwConfigVersion,
                                                 IReadOnlyCollection<UserControlFunctionType>
                                                     functionsWhereE2EShouldBeForcedOn)
        {
            // Eligibility is checked first, so the forced-on list is consulted only for eligible
            // functions.
            return function.IsEligibleForE2E(fwConfigVersion) && !function.ShouldE2EBeForcedOn(functionsWhereE2EShouldBeForcedOn);
        }
    }
}
