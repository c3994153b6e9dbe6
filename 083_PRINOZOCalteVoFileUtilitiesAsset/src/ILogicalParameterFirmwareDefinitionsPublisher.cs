/*
 * Declares publishing operations that each take an output directory; two overloads accept one or
 * many release paths, and two others take only the directory.
 */
using System.Collections.Generic;

namespace PRINOZO.CalteVo.FileUtilities.AssetsHarvester
{
    public interface ILogicalParameterFirmwareDefinitionsPublisher
    {
        void Publish(
            IEnumerable<string> firmwareReleasePaths,
            string outputDirectory);

        void Publish(
            string firmwareReleasePath,
            string outputDirectory);

        void PublishDORMEREX2DependentAssets(
            string outputDirectory);

        void PublishSchemaVersionFile(
            string outputDirectory);
    }
}
