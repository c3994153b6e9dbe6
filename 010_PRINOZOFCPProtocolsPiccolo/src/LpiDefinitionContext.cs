/*
 * Builds a context description from a flags byte, an id and packed two-byte group instance
 * entries. Flag bits 0, 1 and 2 set the three booleans, and any other flag bits are not read. Each
 * GroupInstances row holds a group id and an instance id.
 */
using PRINOZO.Common.Extensions.System;

#pragma warning disable 1591

namespace PRINOZO.FCP.Protocols.Piccolo
{
    [System.Diagnostics.CodeAnalysis.SuppressMessage("ReSharper", "InconsistentNaming")]
    public class LpiDefinitionContext
    {
        public bool IsAfsFile;
        public bool IsAutoRefresh;
        public bool IsPersistent;

        public ushort Id;

        public ushort[][] GroupInstances;

        public LpiDefinitionContext(byte flags, ushort id, int numberOfGroupInstances, byte[] groupInstances)
        {
            IsAfsFile = (flags & 0x1) != 0;
            IsAutoRefresh = (flags & 0x2) != 0;
            IsPersistent = (flags & 0x4) != 0;

            Id = id;

            GroupInstances = new ushort[numberOfGroupInstances][];
            int g = 0;
            for (int j = 0; j < numberOfGroupInstances; j++)
            {
                // The group id takes the low nibble of the first byte and all of the second, and
                // the instance id is the first byte's top bit: 0x83, 0x10 gives group 0x310 = 784,
                // instance 1.
                ushort groupId = (ushort)(groupInstances[g + 1] + ((groupInstances[g] & 0x0F) << 8));
                ushort instanceId = (ushort)(((groupInstances[g] & 0x80) >> 7) & 0xFF);
                GroupInstances[j] = new ushort[2] { groupId, instanceId };
                g += 2;
            }
        }
    }
}
