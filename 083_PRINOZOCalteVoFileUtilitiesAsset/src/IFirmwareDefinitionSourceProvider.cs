using System.Collections.Generic;

namespace PRINOZO.CalteVo.FileUtilities.AssetsHarvester
{
	/// <summary>
	/// Interface defining behavior necessary to find firmware release artifacts
	/// </summary>
	public interface IFirmwareDefinitionSourceProvider
	{
		/// <summary>
		/// Gets the particular firmware source type a given implementation searches for
		/// </summary>
		SupportedSourceFormat SourceFormat { get; }

		/// <summary>
		/// Searches for and returns the firmware release artifacts found at the specified
		/// paths
		/// </summary>
		/// <param name="inputPaths">Paths to search for firmware artifacts</param>
		/// <returns>All firmware artifacts found in the specified location</returns>
		IEnumerable<IFirmwareConversionSource> Search(IEnumerable<string> inputPaths);
	}
}
