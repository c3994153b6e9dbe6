/*
 * Records an element count together with its memory block names and the firmware version range
 * over which it was seen.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using PRINOZO.Common.Definition.FirmwareStructures;

namespace PRINOZO.CalteVo.FileUtilities.AssetsHarvester
{
    [Serializable]
    [ExcludeFromCodeCoverage]
    public class LegacyParameterElementCountEntity
    {
        public int ElementCount { get; set; }
        public HashSet<string> MemoryBlocks { get; set; }
        public FirmwareConfigurationVersion MaximumVersion { get; set; }
        public FirmwareConfigurationVersion MinimumVersion { get; set; }

        /// <summary>
        /// Widens the range by at most one bound: with range 2 to 5, version 1 sets the minimum, 7
        /// sets the maximum, and 3 changes nothing.
        /// </summary>
        public void AddVersionIfNotInRange(FirmwareConfigurationVersion version)
        {
            if (MinimumVersion > version)
            {
                MinimumVersion = version;
                return;
            }

            if (MaximumVersion < version)
            {
                MaximumVersion = version;
            }
        }
    }
}
