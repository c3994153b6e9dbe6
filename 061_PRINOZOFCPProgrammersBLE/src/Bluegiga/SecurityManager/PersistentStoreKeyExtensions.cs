using PRINOZO.Common.Extensions.System;
using PRINOZO.FCP.Programmers.BLE.Bluegiga.Protocol;

namespace PRINOZO.FCP.Programmers.BLE.Bluegiga.SecurityManager
{
    /// <summary>
    /// Provides extension methods for the <see cref="PersistentStoreKey"/> type.
    /// </summary>
    public static class PersistentStoreKeyExtensions
    {
        /// <summary>
        /// Returns the persistent store key as a Bluegiga-compatible <see cref="ushort"/> value.
        /// </summary>
        /// <param name="key">The key.</param>
        /// <param name="slotIndex">Index of the slot for the key if it is a bond identity.</param>
        public static ushort AddSlotIndexPrefixToPersistenStoreKeyIfRequired(this PersistentStoreKey key, int slotIndex)
        {
            // User and central IRK keys are single-valued, so they are sent without a slot prefix.
            if (!key.GetDoesKeyHaveMultipleSlots())
            {
                return (ushort)key;
            }

            // The slot index must fit the single high byte of the key.
            slotIndex.ThrowIfOutOfBounds(nameof(slotIndex), byte.MinValue, byte.MaxValue);
            // The slot index goes in the high byte; a key that already uses bits above 0xFF would
            // be combined with it by OR.
            return (ushort)((ushort)key | ((ushort)slotIndex << 8));
        }

        /// <summary>
        /// Returns <c>true</c> if the persistent store key deals with multiple slots instead of 
        /// being a singular value (i.e. central key values).
        /// </summary>
        public static bool GetDoesKeyHaveMultipleSlots(this PersistentStoreKey key)
        {
            return key != PersistentStoreKey.User &&
                key != PersistentStoreKey.CentralIdentityResolvingKey;
        }
    }
}
