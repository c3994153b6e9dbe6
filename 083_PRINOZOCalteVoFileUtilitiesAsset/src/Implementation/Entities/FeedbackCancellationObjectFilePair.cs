namespace PRINOZO.CalteVo.FileUtilities.AssetsHarvester.Implementation.Entities
{
    /// <summary>
    /// Pairs source and output filenames for optimized FeedbackCancellationObjectFile
    /// </summary>
    public class FeedbackCancellationObjectFilePair
    {
        /// <summary>
        /// Gets / sets the output filename.
        /// </summary>
        public string OutputFilename { get; set; }

        /// <summary>
        /// Gets / sets source path of original FCO.
        /// </summary>
        public string SourcePath { get; set; }
    }
}
