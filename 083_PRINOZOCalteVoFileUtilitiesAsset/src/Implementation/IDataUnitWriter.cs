/*
 * Declares a single method that writes a data unit given an output directory path.
 */
namespace PRINOZO.CalteVo.FileUtilities.AssetsHarvester.Implementation
{
	public interface IDataUnitWriter
	{
		void WriteDataUnit(string outputDirectory);
	}
}
