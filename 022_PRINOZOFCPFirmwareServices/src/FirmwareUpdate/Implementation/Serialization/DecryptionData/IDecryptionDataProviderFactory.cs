/*
 * Declares a factory that builds an IDecryptionDataProvider from a single file path.
 */
using JetBrains.Annotations;
using PRINOZO.Common.Extensions.System;
using PRINOZO.Common.Serialization;

namespace PRINOZO.FCP.FirmwareServices.FirmwareUpdate.Implementation.Serialization.DecryptionData
{
    public interface IDecryptionDataProviderFactory
    {
        IDecryptionDataProvider CreateDataProvider(string filepath);
    }
}
