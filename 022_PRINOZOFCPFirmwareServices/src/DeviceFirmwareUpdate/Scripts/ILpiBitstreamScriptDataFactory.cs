/*
 * Builds the bitstream bytes for a parameter script from element keys, their data and the bit
 * count of each element, optionally compressed, using a context property provider.
 */
using System.Collections.Generic;
using PRINOZO.Common.Parameters.LogicalModel;
using PRINOZO.Common.Parameters.MemoryModel.Entity;

namespace PRINOZO.FCP.FirmwareServices.DeviceFirmwareUpdate.Scripts
{
    public interface ILpiBitstreamScriptDataFactory
    {
        byte[] GetLpiBitstreamForParameterScript(bool compressed, IReadOnlyList<ElementKey> elementKeys, byte[] data, IDictionary<ElementKey, byte> elementBitCounts,
                                                           IContextPropertyProvider contextPropertyProvider);
    }
}
