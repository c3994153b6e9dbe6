/*
 * Extends the read-only image conditions with the firmware image's encryption type and a way to
 * drop conditions the implementation holds in a cache.
 */
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Common.Definition.FirmwareStructures;
using PRINOZO.Common.Extensions.System;
using PRINOZO.Common.Parameters.Translators;
using PRINOZO.FCP.FirmwareServices.FirmwareLoad.Implementation.Serialization.FwiFile;
using PRINOZO.FCP.FirmwareServices.FirmwareLoad;
using PRINOZO.FCP.FirmwareServices.FirmwareUpdate.Implementation.Serialization.FirmwareImage;
using PRINOZO.FCP.FirmwareServices.FirmwareUpdate.Implementation.Serialization.FwiFile;
using PRINOZO.FCP.Parameters.Interfaces;
using PRINOZO.FCP.Protocols.SSI.Wired;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using System;

namespace PRINOZO.FCP.FirmwareServices.FirmwareUpdate.Implementation
{
    public interface IFirmwareImageConditions : IReadOnlyImageConditions
    {
        FirmwareEncryptionType EncryptionType { get; }
        /// <summary>
        /// Takes no arguments and returns nothing, so its only effect is on the implementation's
        /// own cached conditions.
        /// </summary>
        void ClearCachedConditions();
    }
}
