/*
 * Describes the read-only data needed for decryption: the firmware versions it covers, a metadata
 * path, a list of key pointers, and the decryption module's contents with their file format.
 */
using JetBrains.Annotations;
using PRINOZO.Common.Definition.FirmwareStructures;
using PRINOZO.Common.Encryption;
using PRINOZO.Common.Extensions.System;
using PRINOZO.Common.Serialization;
using PRINOZO.FCP.FirmwareServices.Shared.ModuleLoading.CfxAndRCore;
using System.Collections.Generic;
using System.Globalization;
using System;

namespace PRINOZO.FCP.FirmwareServices.FirmwareUpdate.Implementation.Serialization.DecryptionData
{
    public interface IDecryptionData
    {
        IReadOnlyList<FirmwareVersion> FirmwareVersions { get; }
        string FirmwareMetadataPath { get; }
        IReadOnlyList<ushort> KeyPointers { get; }
        /// <summary>
        /// The module contents are held as a string, and DecryptionModuleFileFormat tells how that
        /// string is to be read.
        /// </summary>
        string DecryptionModuleContents { get; }
        CfxAndRCoreFile.Format DecryptionModuleFileFormat { get; }
    }
}
