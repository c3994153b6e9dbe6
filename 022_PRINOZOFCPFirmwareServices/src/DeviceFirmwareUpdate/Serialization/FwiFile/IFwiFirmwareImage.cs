/*
 * Read-only view of a firmware image file at FullPath, listing its defined images, load conditions
 * and operations.
 */
using System.Collections.Generic;

namespace PRINOZO.FCP.FirmwareServices.DeviceFirmwareUpdate.Serialization.FwiFile;

public interface IFwiFirmwareImage
{
    public string FullPath { get; }

    IReadOnlyList<Image> GetDefinedImages();

    IReadOnlyList<IFirmwareConditionDefiniton> GetDefinedLoadConditions();
        
    IReadOnlyList<Operation> GetAllOperations();
}
