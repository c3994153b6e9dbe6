/*
 * Exposes a read-only version, source path and output filename for one conversion result.
 */
using PRINOZO.Common.Definition.FirmwareStructures;

namespace PRINOZO.CalteVo.FileUtilities.AssetsHarvester
{
	public interface IFirmwareConversionResult
	{
		FirmwareConfigurationVersion Version { get; }

		string SourcePath { get; }

		string OutputFilename { get; }
	}
}
