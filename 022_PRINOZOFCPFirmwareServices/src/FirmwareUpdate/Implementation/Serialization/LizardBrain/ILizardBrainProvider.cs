/*
 * Declares a lookup for the ILizardBrain compatible with a source firmware version. It is given
 * the properties of each memory bank, keyed by MemoryIdentifier, and the implementation judges
 * compatibility from these two inputs.
 */
using PRINOZO.Common.Definition.FirmwareStructures;
using PRINOZO.Common.Extensions.System;
using PRINOZO.Common.Parameters.MemoryModel;
using PRINOZO.Common.Serialization;
using PRINOZO.FCP.FirmwareServices.FirmwareUpdate.Implementation.Serialization.LizardBrain;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System;

namespace PRINOZO.FCP.FirmwareServices.FirmwareUpdate.Implementation.Serialization.LizardBrain
{
    public interface ILizardBrainProvider
    {
        ILizardBrain GetCompatibleLizardBrainFor(FirmwareVersion sourceVersion, Dictionary<MemoryIdentifier, MemoryProperties> memoryBankProperties);
    }
}
