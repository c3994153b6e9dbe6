/*
 * Base class for sub-rules that alter a single firmware parameter. Populate stores the alteration,
 * takes the target parameter name from its WhenValue, and builds a version constraint only when
 * one is given. Subclasses read Alteration in Alter, so Populate has to run before it. Clone
 * returns a shallow copy that shares the alteration.
 */
using System;
using PRINOZO.Common.Parameters.MemoryModel.Entity;
using PRINOZO.TeldeLia.Parameters.FirmwareStructures;

namespace PRINOZO.CalteVo.FileUtilities.AssetsHarvester.Implementation.Transformations.SubRules
{
    public abstract class ParameterTransformSubRuleBase : IParameterTransformSubRule, ICloneable
    {
        public string Parameter { get; private set; }
        public VersionConstraint Constraint { get; private set; }
        public PhysicalDefinitionParameterAlterationEntity Alteration { get; private set; }


        public void Populate(PhysicalDefinitionParameterAlterationEntity alteration)
        {
            // This must be done for legacy serialized configurations.
            if (alteration == null)
            {
                throw new ArgumentNullException(nameof(alteration), "Alteration cannot be null. This could be a deserialization error.");
            }

            Alteration = alteration;
            Parameter = alteration.WhenValue;

            if (alteration.VersionConstraintIs != null)
            {
                Constraint = new VersionConstraint(alteration.VersionConstraintIs);
            }
        }

        public abstract bool IsApplicableTo(PhysicalDefinitionParameterAlterationEntity alteration);

        public abstract void Alter(FirmwareParameter parameter);

        public object Clone()
        {
            return MemberwiseClone();
        }
    }
}
