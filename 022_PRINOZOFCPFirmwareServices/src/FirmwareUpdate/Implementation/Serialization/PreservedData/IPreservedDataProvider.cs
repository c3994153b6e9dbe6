/*
 * Declares a loader that reads preserved data from a file path into an IPreservedData.
 */
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Common.Serialization;
using System.Collections.Generic;

namespace PRINOZO.FCP.FirmwareServices.FirmwareUpdate.Implementation.Serialization.PreservedData
{
    public interface IPreservedDataProvider
    {
        IPreservedData Load(string filePath);
    }
}
