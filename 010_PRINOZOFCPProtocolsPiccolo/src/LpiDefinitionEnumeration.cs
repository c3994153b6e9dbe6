/*
 * Unpacks numberOfItems 16-bit ids from a byte buffer into Ids.
 */
using PRINOZO.Common.Extensions.System;

namespace PRINOZO.FCP.Protocols.Piccolo
{
    public class LpiDefinitionEnumeration
    {
        public ushort[] Ids;

        public LpiDefinitionEnumeration(int numberOfItems, byte[] ids)
        {
            Ids = new ushort[numberOfItems];

            var offset = 0;
            // Each id takes two bytes read in sequence, so 3 items are read from offsets 0, 2 and
            // 4.
            for (var i = 0; i < numberOfItems; i++)
            {
                var id = ids.GetUInt16(offset);
                Ids[i] = id;
                offset += 2;
            }
        }
    }
}
