using System;
using System.Linq;
using PRINOZO.Common.Parameters.MemoryModel;

namespace PRINOZO.FCP.Protocols
{
    /// <summary>
    /// Provides useful or common behavior for <see cref="IMemoryBankPropertyProvider"/> instances.
    /// </summary>
    public static class MemoryBankPropertyProviderExtensions
    {
        /// <summary>
        /// Throws an exception if a given memory bank identifier is not supported.
        /// </summary>
        /// <param name="self">The object being tested.</param>
        /// <param name="identifier">The identifier.</param>
        /// <exception cref="InvalidOperationException">When the identifier is not one of the supported identifiers.</exception>
        public static void ThrowIfMemoryBankIsNotSupported(this IMemoryBankPropertyProvider self, MemoryIdentifier identifier)
        {
            // Keys are the supported identifiers; the error message lists them all.
            if (!self.MemoryBankProperties.ContainsKey(identifier))
            {
                var supported = string.Join(", ", self.MemoryBankProperties.Keys);
                throw new InvalidOperationException(
                    FormattableString.Invariant($"Unsupported memory '{identifier}'. Expecting one of the following memories: {supported}."));
            }
        }
    }
}
