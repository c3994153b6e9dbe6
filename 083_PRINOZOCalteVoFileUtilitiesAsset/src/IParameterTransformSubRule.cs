/*
 * Cloneable sub-rule keyed by a parameter name and a version constraint and holding an alteration
 * entity; IsApplicableTo and Populate take such an entity, while Alter acts on a
 * FirmwareParameter.
 */
using System;
using PRINOZO.Common.Parameters.MemoryModel.Entity;
using PRINOZO.TeldeLia.Parameters.FirmwareStructures;

namespace PRINOZO.CalteVo.FileUtilities.AssetsHarvester
{
	public interface IParameterTransformSubRule: ICloneable
	{
		string Parameter { get; }

		VersionConstraint Constraint { get; }

		PhysicalDefinitionParameterAlterationEntity Alteration { get; }

		bool IsApplicableTo(PhysicalDefinitionParameterAlterationEntity alteration);

		void Populate(PhysicalDefinitionParameterAlterationEntity alteration);

		void Alter(FirmwareParameter parameter);
	}
}
