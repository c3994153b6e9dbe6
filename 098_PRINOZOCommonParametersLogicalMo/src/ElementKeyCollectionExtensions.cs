/*
 * Totals the bit size of a run of element keys, taking each element's size from the context
 * properties. The running total is realigned whenever the group changes between neighbouring keys,
 * including a return to an earlier group.
 */
using System.Collections.Generic;
using PRINOZO.Common.Parameters.MemoryModel.Entity;
using PRINOZO.Common.Parameters.MemoryModel;
using PRINOZO.Common.Extensions.System;

namespace PRINOZO.Common.Parameters.LogicalModel
{
    public static class ElementKeyCollectionExtensions
    {
        public static int CalculateElementDataSizeInBits(this IEnumerable<ElementKey> elementKeys, IContextProperties contextProperties, int startIndex, int length)
        {
            var elementsList = elementKeys.AsList();
            int sizeInBits = 0;
            // startIndex must point at an existing key even when length is 0, because the first
            // key's group seeds the comparison.
            ushort currentGroupIndex = elementsList[startIndex].GroupIndex;
            for (int i = startIndex; i < startIndex + length; i++)
            {
                var elementKey = elementsList[i];
                if (elementKey.GroupIndex != currentGroupIndex)
                {
                    // On a group change, the total is converted to a byte count and back to bits,
                    // so the next group starts on a whole-byte boundary.
                    sizeInBits = AddressRange.GetByteCount(sizeInBits) * 8;
                    currentGroupIndex = elementKey.GroupIndex;
                }

                sizeInBits += contextProperties.GetElementSizeInBits(elementKey.GroupIndex, elementKey.ParameterIndex, elementKey.ElementIndex);
            }

            return sizeInBits;
        }
    }
}
