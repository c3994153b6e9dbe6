/*
 * Rule set tagged with a phase, offering an applicability test and a transform over one context.
 */
using PRINOZO.Common.Definition.FirmwareStructures;

namespace PRINOZO.CalteVo.FileUtilities.AssetsHarvester
{
	public interface ITransformRuleSet
	{
		MetadataTransformationContextPhase Phase { get; }

		bool IsApplicableTo(MetadataTransformationContext context);

		void Transform(MetadataTransformationContext context);
	}
}
