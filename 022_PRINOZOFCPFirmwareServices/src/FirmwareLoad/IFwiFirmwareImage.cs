/*
 * Gives access to a parsed FWI firmware file: its full path, all of its operations, the load
 * conditions it defines and its defined images.
 */
using PRINOZO.FCP.FirmwareServices.FirmwareLoad.Implementation.Serialization.FwiFile;
using System.Collections.Generic;
using Image = PRINOZO.FCP.FirmwareServices.FirmwareLoad.Implementation.Serialization.FwiFile.Image;

namespace PRINOZO.FCP.FirmwareServices.FirmwareLoad
{
    public interface IFwiFirmwareImage
    {
        string FullPath { get; }
        IReadOnlyList<Operation> GetAllOperations();
        IReadOnlyList<IFirmwareConditionDefiniton> GetDefinedLoadConditions();
        IReadOnlyList<Image> GetDefinedImages();
    }
}
