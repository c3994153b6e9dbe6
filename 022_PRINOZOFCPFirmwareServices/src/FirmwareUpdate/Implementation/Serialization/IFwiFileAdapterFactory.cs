/*
 * Declares a factory that builds an IFwiFileAdapter from FWI file entities, the directory holding
 * their image definitions, and a set of read-only image conditions supplied at creation.
 */
using PRINOZO.Common.Extensions.System;
using PRINOZO.Common.Parameters.MemoryModel;
using PRINOZO.Common.Serialization;
using PRINOZO.FCP.FirmwareServices.FirmwareLoad.Implementation.Serialization.FwiFile;
using System.Collections.Generic;

using PRINOZO.FCP.FirmwareServices.FirmwareUpdate.Implementation.Serialization.FwiFile;

namespace PRINOZO.FCP.FirmwareServices.FirmwareUpdate.Implementation.Serialization
{
    public interface IFwiFileAdapterFactory
    {
        IFwiFileAdapter CreateAdapter(IReadOnlyList<FwiFileEntity> fileEntities, string imageDefinitionDirectory, IReadOnlyImageConditions conditions);
    }
}
