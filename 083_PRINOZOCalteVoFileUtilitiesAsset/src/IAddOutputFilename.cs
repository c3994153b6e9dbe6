/*
 * Declares one method that turns a sequence of conversion sources into conversion results.
 */
using System.Collections.Generic;
using PRINOZO.Common.Definition.FirmwareStructures;

namespace PRINOZO.CalteVo.FileUtilities.AssetsHarvester
{
	public interface IAddOutputFilename
	{
		IEnumerable<IFirmwareConversionResult> AttachOutputFilename(
			IEnumerable<IFirmwareConversionSource> sources);
	}
}
