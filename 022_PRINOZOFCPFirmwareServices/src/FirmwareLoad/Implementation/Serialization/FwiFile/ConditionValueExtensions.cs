/*
 * Decides whether a condition value's id stands for the given firmware build type. Each defined
 * build type is linked to two fixed ids, and the ids are matched ignoring case.
 */
using System;
using PRINOZO.FCP.FirmwareServices.FirmwareUpdate;

namespace PRINOZO.FCP.FirmwareServices.FirmwareLoad.Implementation.Serialization.FwiFile
{
    public static class ConditionValueExtensions
    {
        public static bool ConditionValueMatchesBuildType(this ConditionValue condition, FirmwareEncryptionType buildType)
        {
            // A cast integer that is not a member of the enum is rejected here, before any id is
            // compared.
            if (!Enum.IsDefined(typeof(FirmwareEncryptionType), buildType))
            {
                throw new ArgumentOutOfRangeException(nameof(buildType));
            }

            if (buildType == FirmwareEncryptionType.Encrypted)
            {
                // The ids must match exactly, apart from case. For example, "PRODUCTION" matches
                // Encrypted, but "SmurfEolUnlocked" does not match Encrypted, because the
                // comparison is whole-string and not by prefix.
                return condition.Id.Equals("production", StringComparison.OrdinalIgnoreCase) ||
                       condition.Id.Equals("SmurfEol", StringComparison.OrdinalIgnoreCase);
            }

            if (buildType == FirmwareEncryptionType.Unencrypted)
            {
                return condition.Id.Equals("development", StringComparison.OrdinalIgnoreCase) ||
                       condition.Id.Equals("SmurfEolUnlocked", StringComparison.OrdinalIgnoreCase);
            }

            // This is reached by a defined enum member that has neither branch above, so new build
            // types need their own id mapping here.
            throw new InvalidOperationException($"No build type condition value matches are defined for {buildType}");
        }
    }
}
