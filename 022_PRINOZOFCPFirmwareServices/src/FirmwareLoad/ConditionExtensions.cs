/*
 * Decides whether a condition's Value fits an encrypted or an unencrypted build by comparing it,
 * ignoring case, with the constants on Condition. Id is never looked at. An undefined build type
 * throws ArgumentOutOfRangeException. A defined type with no case here throws
 * InvalidOperationException.
 */
using System;
using PRINOZO.FCP.FirmwareServices.FirmwareUpdate;

namespace PRINOZO.FCP.FirmwareServices.FirmwareLoad
{
    public static class ConditionExtensions
    {
        public static bool ConditionMatchesBuildType(this Condition condition, FirmwareEncryptionType buildType)
        {
            // Enum.IsDefined rejects integers cast to the enum that match no member, so the
            // default branch is reached only by a defined member that has no case below.
            if (!Enum.IsDefined(typeof(FirmwareEncryptionType), buildType))
            {
                throw new ArgumentOutOfRangeException(nameof(buildType));
            }

            switch (buildType)
            {
                case FirmwareEncryptionType.Encrypted:
                    // Case is ignored, so "PRODUCTION" and "smurfeol" both count as Encrypted.
                    // "development" or "SmurfEolUnlocked" counts as Unencrypted.
                    return condition.Value.Equals(Condition.ProductionBuildConditionString, StringComparison.OrdinalIgnoreCase)
                           || condition.Value.Equals(Condition.SmurfEolBuildConditionString, StringComparison.OrdinalIgnoreCase);

                case FirmwareEncryptionType.Unencrypted:
                    return condition.Value.Equals(Condition.DevelopmentBuildConditionString, StringComparison.OrdinalIgnoreCase)
                           || condition.Value.Equals(Condition.SmurfEolUnlockedBuildConditionString, StringComparison.OrdinalIgnoreCase);

                default:
                    throw new InvalidOperationException($"No build type condition matches are defined for {buildType}");
            }
        }
    }
}
