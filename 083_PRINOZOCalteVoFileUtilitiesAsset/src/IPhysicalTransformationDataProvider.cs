/*
 * Exposes one read-only physical definition transformation entity through its Transformations
 * property.
 */
namespace PRINOZO.CalteVo.FileUtilities.AssetsHarvester
{
	public interface IPhysicalTransformationDataProvider
	{
		PhysicalDefinitionTransformationEntity Transformations { get; }
	}
}
