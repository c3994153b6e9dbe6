/*
 * Immutable result pairing a firmware version with its source file path and the output filename,
 * all set once in the constructor.
 */
using PRINOZO.Common.Definition.FirmwareStructures;

namespace PRINOZO.CalteVo.FileUtilities.AssetsHarvester.Implementation.SourceProviders
{
    public class FirmwareConversionResult : IFirmwareConversionResult
    {
        public FirmwareConversionResult(FirmwareConfigurationVersion version, string sourcePath, string outputFile)
        {
            Version = version;
            SourcePath = sourcePath;
            // Callers may pass a renamed file, such as REMInit.<version>.o for reminit.o sources.
            OutputFilename = outputFile;
        }

        public FirmwareConfigurationVersion Version { get; }
        public string SourcePath { get; }
        public string OutputFilename { get; }
    }
}
