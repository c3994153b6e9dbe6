/*
 * Extension methods that order FirmwarePlatform values by their underlying enum values. IsAtLeast
 * and IsAtMost reject Unknown, while IsBetween treats an Unknown subject as outside every range.
 * IsPiccolo builds on IsAtLeast, and DataDirectory maps a platform to its folder name. The shared
 * error message names the newest platform found below Jaguar_471.
 */
using System;
using System.Linq;
using PRINOZO.Common.Extensions.System;

namespace PRINOZO.Common.Definition.FirmwareStructures
{
    public static class FirmwarePlatformExtensions
    {
        public static bool IsAtLeast(this FirmwarePlatform firmwarePlatform, FirmwarePlatform otherFirmwarePlatform)
        {
            if (firmwarePlatform == FirmwarePlatform.Unknown || otherFirmwarePlatform == FirmwarePlatform.Unknown)
            {
                throw new ArgumentException(UnknownFirmwarePlatformMessage);
            }

            // Compares the enum's numeric values, so the values given in the enum declaration
            // decide the order.
            return firmwarePlatform >= otherFirmwarePlatform;
        }

        public static bool IsAtMost(this FirmwarePlatform firmwarePlatform, FirmwarePlatform otherFirmwarePlatform)
        {
            if (firmwarePlatform == FirmwarePlatform.Unknown || otherFirmwarePlatform == FirmwarePlatform.Unknown)
            {
                throw new ArgumentException(UnknownFirmwarePlatformMessage);
            }

            return firmwarePlatform <= otherFirmwarePlatform;
        }

        public static bool IsBetween(
            this FirmwarePlatform firmwarePlatform,
            FirmwarePlatform firstFirmwarePlatform,
            FirmwarePlatform lastFirmwarePlatform)
        {
            // An Unknown subject returns false instead of throwing, but an Unknown bound still
            // throws below.
            if (firmwarePlatform == FirmwarePlatform.Unknown)
            {
                return false;
            }

            if (firstFirmwarePlatform == FirmwarePlatform.Unknown ||
                lastFirmwarePlatform == FirmwarePlatform.Unknown)
            {
                throw new ArgumentException(UnknownFirmwarePlatformMessage);
            }

            // Equal bounds reduce to a plain equality test.
            if (firstFirmwarePlatform == lastFirmwarePlatform)
            {
                return firmwarePlatform == firstFirmwarePlatform;
            }

            // Swapping makes the bounds order-free, so (Tesla, Marconi) and (Marconi, Tesla) give
            // the same inclusive range.
            if (firstFirmwarePlatform.IsAtLeast(lastFirmwarePlatform))
            {
                var temp = firstFirmwarePlatform;
                firstFirmwarePlatform = lastFirmwarePlatform;
                lastFirmwarePlatform = temp;
            }

            return firmwarePlatform.IsAtLeast(firstFirmwarePlatform) && firmwarePlatform.IsAtMost(lastFirmwarePlatform);
        }

        public static bool IsPiccolo (this FirmwarePlatform firmwarePlatform)
        {
            // An Unknown platform throws through IsAtLeast instead of returning false.
            return firmwarePlatform.IsAtLeast(FirmwarePlatform.Lamarr);
        }

        public static string DataDirectory(this FirmwarePlatform firmwarePlatform)
        {
            // Mersenne and Rst share one folder. Any platform without a case here, such as
            // NyquistBeta, Nyquist or Unknown, throws.
            switch (firmwarePlatform)
            {
                case FirmwarePlatform.Roxo:
                    return "Roxo";
                case FirmwarePlatform.Mersenne:
                    return "Galteto1";
                case FirmwarePlatform.Rst:
                    return "Galteto1";
                case FirmwarePlatform.Marconi:
                    return "Galteto2";
                case FirmwarePlatform.Morse:
                    return "Galteto3";
                case FirmwarePlatform.Tesla:
                    return "Galteto4";
                case FirmwarePlatform.Turing:
                    return "Galteto5";
                case FirmwarePlatform.Faraday:
                    return "Faraday";
                case FirmwarePlatform.Hopper:
                    return "Hopper";
                case FirmwarePlatform.Lamarr:
                    return "Lamarr";
                case FirmwarePlatform.Mozart:
                    return "Mozart";
                default:
                    throw new ArgumentOutOfRangeException(nameof(firmwarePlatform), "No data directory defined for the given platform.");
            }
        }

        /// <summary>
        /// Rebuilt on every access, so LatestPlatform is computed each time an error is raised.
        /// </summary>
        private static string UnknownFirmwarePlatformMessage =>
            $"Unknown firmware configuration version. Either the aid is unbranded/uninitialized, or it is newer than {LatestPlatform}.";

        /// <summary>
        /// The newest generation, the last one before the recovery chip platforms.
        /// </summary>
        private static FirmwarePlatform LatestPlatform =>
            EnumUtils.GetValues<FirmwarePlatform>().Last(platform => platform < FirmwarePlatform.Jaguar_471);
    }
}
