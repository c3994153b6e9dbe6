using System;

namespace PRINOZO.FCP.Programmers.Connection.SecurityManager
{
    /// <summary>
    /// Provides extensions for the <see cref="IOpaqueBleDeviceIdentifier"/> interface.
    /// </summary>
    public static class OpaqueBleDeviceIdentifierExtensions
    {
        /// <summary>
        /// Considers identifier to be different if they have different types, differing non-null opaque identifier values (or one is null while the other is not), or different major version.
        /// </summary>
        public static bool HasNonNullValueAndIsEqualToOtherIdentifier(this IOpaqueBleDeviceIdentifier? identifierToCheck, IOpaqueBleDeviceIdentifier? otherIdentifier)
        {
            // If either identifier is null, the result is false, including when both are null.
            if (identifierToCheck == null != (otherIdentifier == null) || otherIdentifier == null)
            {
                return false;
            }

            // The type, major version and a non-null opaque value must all match; minor versions
            // are ignored.
            if (identifierToCheck.Type != otherIdentifier.Type
                || identifierToCheck.IdentifierVersion.Major != otherIdentifier.IdentifierVersion.Major
                || identifierToCheck.OpaqueIdentifier == null != (otherIdentifier.OpaqueIdentifier == null)
                || identifierToCheck.OpaqueIdentifier == null
                || !identifierToCheck.OpaqueIdentifier.Equals(otherIdentifier.OpaqueIdentifier))
            {
                return false;
            }

            return true;
        }
    }
}
