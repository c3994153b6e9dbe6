/*
 * A legacy parameter's name with its list of element counts, each with its own version range and
 * memory blocks.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using PRINOZO.Common.Definition.FirmwareStructures;

namespace PRINOZO.CalteVo.FileUtilities.AssetsHarvester
{
    [Serializable]
    [ExcludeFromCodeCoverage]
    public class LegacyParameterEntity
    {
        public string Name { get; set; }
        public List<LegacyParameterElementCountEntity> ElementCounts { get; set; }
    }
}
