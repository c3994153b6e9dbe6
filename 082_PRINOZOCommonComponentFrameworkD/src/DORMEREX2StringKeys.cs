/*
 * Holds sixteen string constants for copy and move of memories, each set to the exact text of its
 * own name, so code can use a key by identifier instead of repeating the literal. Because they are
 * const, the C# compiler copies their values into every caller, so a changed value reaches other
 * assemblies only after those are rebuilt.
 */
namespace PRINOZO.Common.ComponentFramework.Data
{
    /// <summary>
    /// A class containing the shared string keys.
    /// </summary>
    public static class DORMEREX2StringKeys
    {
        #region Copy/Move memory

        /// <summary>
        /// Renaming the identifier leaves this value as it is unless the literal is edited too, so
        /// the name and value can drift apart.
        /// </summary>
        public const string CopyMoveMemory_OnlyOnePhoneStreamingMasterPerDevice = "CopyMoveMemory_OnlyOnePhoneStreamingMasterPerDevice";

        public const string CopyMoveMemory_AutocoilATRCannotExistInMoreThanOneMemoryException = "CopyMoveMemory_AutocoilATRCannotExistInMoreThanOneMemoryException";

        public const string CopyMoveMemory_CannotCopyOverStarNormalException = "CopyMoveMemory_CannotCopyOverStarNormalException";

        /// <summary>
        /// As a compile-time constant, it can also be used in switch case labels and attribute
        /// arguments.
        /// </summary>
        public const string CopyMoveMemory_CannotDisableMemory1Exception = "CopyMoveMemory_CannotDisableMemory1Exception";

        public const string CopyMoveMemory_CannotHaveAutocoilInMemory1Exception = "CopyMoveMemory_CannotHaveAutocoilInMemory1Exception";

        public const string CopyMoveMemory_CannotHaveAutomaticTelephoneInMemory1Exception = "CopyMoveMemory_CannotHaveAutomaticTelephoneInMemory1Exception";

        public const string CopyMoveMemory_CannotHaveTelecoilInMemory1Exception = "CopyMoveMemory_CannotHaveTelecoilInMemory1Exception";

        public const string CopyMoveMemory_CannotSetEarToEarPhoneInMemory1 = "CopyMoveMemory_CannotSetEarToEarPhoneInMemory1";

        public const string CopyMoveMemory_EnvironmentNotAllowedInMemory = "CopyMoveMemory_EnvironmentNotAllowedInMemory";

        public const string CopyMoveMemory_InvalidCopyMemoryDoesNotExistException = "CopyMoveMemory_InvalidCopyMemoryDoesNotExistException";

        public const string CopyMoveMemory_InvalidCopyOfATRException = "CopyMoveMemory_InvalidCopyOfATRException";

        public const string CopyMoveMemory_InvalidCopyOfAutocoilException = "CopyMoveMemory_InvalidCopyOfAutocoilException";

        public const string CopyMoveMemory_InvalidCopyOfTelecoilException = "CopyMoveMemory_InvalidCopyOfTelecoilException";

        public const string CopyMoveMemory_InvalidCopyPerRulesException = "CopyMoveMemory_InvalidCopyPerRulesException";

        public const string CopyMoveMemory_LinkedMemoriesCannotBeChanged = "CopyMoveMemory_LinkedMemoriesCannotBeChanged";

        /// <summary>
        /// New copy/move keys go before the endregion marker, with the value matching the name as
        /// above.
        /// </summary>
        public const string CopyMoveMemory_NotCompatibleHearingAidsException = "CopyMoveMemory_NotCompatibleHearingAidsException";

        #endregion
    }
}
