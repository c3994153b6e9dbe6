/*
 * Declares a lookup that returns the IDecryptionData matching a given firmware version, whose type
 * is written fully qualified.
 */
using JetBrains.Annotations;
using PRINOZO.Common.Extensions.System;
using PRINOZO.Common.Serialization;
using System.Linq;
using static System.FormattableString;

namespace PRINOZO.FCP.FirmwareServices.FirmwareUpdate.Implementation.Serialization.DecryptionData
{
    public interface IDecryptionDataProvider
    {
        IDecryptionData GetDecryptionDataFor(PRINOZO.Common.Definition.FirmwareStructures.FirmwareVersion firmwareVersion);
    }
}
