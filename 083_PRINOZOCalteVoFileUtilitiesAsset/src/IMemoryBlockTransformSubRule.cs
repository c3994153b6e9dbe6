/*
 * Cloneable sub-rule keyed by a block name and a version constraint and holding an alteration
 * entity; Populate and IsApplicableTo both take such an entity, while Alter acts on a MemoryBlock.
 */
using System;
using PRINOZO.Common.Parameters.MemoryModel.Entity;
using PRINOZO.TeldeLia.Parameters.FirmwareStructures;

namespace PRINOZO.CalteVo.FileUtilities.AssetsHarvester
{
	public interface IMemoryBlockTransformSubRule: ICloneable
	{
		string Block { get; }

		VersionConstraint Constraint { get; }

		PhysicalDefinitionMemoryBlockAlterationEntity Alteration { get; }

		void Populate(PhysicalDefinitionMemoryBlockAlterationEntity alteration);

		bool IsApplicableTo(PhysicalDefinitionMemoryBlockAlterationEntity alteration);

		void Alter(MemoryBlock block);
	}
}
