using System.Collections.Generic;
using PRINOZO.Common.Definition.FirmwareStructures;
using PRINOZO.CalteVo.FileUtilities.AssetsHarvester.Implementation.Entities;

namespace PRINOZO.CalteVo.FileUtilities.AssetsHarvester.Implementation
{
    /// <summary>
    /// Interface defining behavior necessary to scan a directory for case based feedback C#
    /// and firmware interfaces, pair them by version, and emit a map denoting that information
    /// </summary>
    public interface IFeedbackCancellationObjectFileMapWriter
    {
        /// <summary>
        /// Generates a map defining firmware version, feedback cancellation C# pairings
        /// </summary>
        /// <param name="outputFolder">The location in which the metadata will be written, and
        /// in which the search will take place for fw-files</param>
        /// <param name="writeToFile">True to write the output to a configuration file or false to return it</param>
        /// <returns>A map of firmware version to object paths</returns>
        Dictionary<FirmwareConfigurationVersion, FeedbackCancellationObjectFilePair>
            GenerateMap(string outputFolder, bool writeToFile = true);
    }
}
