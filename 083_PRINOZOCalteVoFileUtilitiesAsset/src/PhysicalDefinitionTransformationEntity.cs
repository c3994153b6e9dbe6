/*
 * Root of the physical definition transformation document, gathering one list per rule kind; each
 * list's element type sets its own XML element name.
 */
using System.Collections.Generic;
using YAXLib.Attributes;
using YAXLib.Enums;

namespace PRINOZO.CalteVo.FileUtilities.AssetsHarvester
{
    /// <summary>
    /// Unlike its item types, it omits SerializeNullObjects, so null lists are left out when
    /// writing; a reference cycle throws.
    /// </summary>
    [YAXSerializableType(Options = YAXSerializationOptions.ThrowUponSerializingCyclingReferences)]
    public class PhysicalDefinitionTransformationEntity
    {
        public List<PhysicalDefinitionDeletedBlockEntity> DeletedBlocks { get; set; }
        public List<PhysicalDefinitionVersionToExcludeEntity> VersionsToExclude { get; set; }
        public List<PhysicalDefinitionParameterAlterationEntity> ParameterAlterations { get; set; }
        public List<PhysicalDefinitionMemoryBlockAlterationEntity> MemoryBlockAlterations { get; set; }
        public List<PhysicalDefinitionVolatileBlockRelationEntity> VolatileBlockRelations { get; set; }
        public List<PhysicalDefinitionDualImageBlockRelationEntity> DualImageBlockRelations { get; set; }
        public List<PhysicalDefinitionRenameMemoryBankEntity> RenameMemoryBanks { get; set; }
        public List<PhysicalDefinitionRenameMemoryBlockEntity> RenameMemoryBlocks { get; set; }
        public List<PhysicalDefinitionTreatAsIntegerEntity> TreatAsIntegers { get; set; }
    }
}
