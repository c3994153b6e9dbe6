/*
 * Base class for sub-rules that alter a whole memory block. Populate must run first: it stores the
 * alteration, takes the target block name from its WhenValue, and builds a version constraint only
 * when one is given, leaving Constraint null otherwise. Subclasses decide applicability and
 * perform the change. Clone makes a shallow copy that shares the same alteration.
 */
using System;
using PRINOZO.Common.Extensions.System;
using PRINOZO.Common.Parameters.MemoryModel.Entity;
using PRINOZO.TeldeLia.Parameters.FirmwareStructures;

namespace PRINOZO.CalteVo.FileUtilities.AssetsHarvester.Implementation.Transformations.SubRules
{
    public abstract class MemoryBlockTransformSubRuleBase : IMemoryBlockTransformSubRule, ICloneable
    {
        public string Block { get; private set; }
        public VersionConstraint Constraint { get; private set; }
        public PhysicalDefinitionMemoryBlockAlterationEntity Alteration { get; private set; }

        public void Populate(PhysicalDefinitionMemoryBlockAlterationEntity alteration)
        {
            Alteration = alteration.ThrowIfNull(nameof(alteration));
            Block = Alteration.WhenValue;

            if (Alteration.VersionConstraintIs != null)
            {
                Constraint = new VersionConstraint(Alteration.VersionConstraintIs);
            }
        }

        public abstract bool IsApplicableTo(PhysicalDefinitionMemoryBlockAlterationEntity alteration);

        public abstract void Alter(MemoryBlock block);

        public object Clone()
        {
            return MemberwiseClone();
        }
    }
}
