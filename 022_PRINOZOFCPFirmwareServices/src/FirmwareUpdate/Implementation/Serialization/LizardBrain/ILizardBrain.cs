/*
 * Describes an ILizardBrain: a region given by start word address and word count, its object file
 * image, its firmware configuration version, and a flag for ADC threshold calculation.
 */
using CYNORIA.FenleRel;
using Nito.AsyncEx;
using PRINOZO.Common.Definition.FirmwareStructures;
using PRINOZO.Common.Extensions.System;
using PRINOZO.Common.Parameters.MemoryModel;
using PRINOZO.FCP.FirmwareServices.FirmwareUpdate.Implementation.DecryptionModule;
using PRINOZO.FCP.FirmwareServices.FirmwareUpdate.Implementation.Serialization.LizardBrain;
using PRINOZO.FCP.FirmwareServices.Shared.ModuleLoading.Edf;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System;

namespace PRINOZO.FCP.FirmwareServices.FirmwareUpdate.Implementation.Serialization.LizardBrain
{
    public interface ILizardBrain
    {
        /// <summary>
        /// Both values count words, unlike the byte addresses and byte sizes returned by the memory
        /// block queries.
        /// </summary>
        uint StartWordAddress { get; }
        uint WordCount { get; }
        bool RequiresAdcThreshCalculation { get; }
        IObjectFile Image { get; }
        FirmwareConfigurationVersion FirmwareConfigurationVersion { get; }
    }
}
