// ReSharper disable once CheckNamespace
namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    partial class AfsReadDfuPackageV1EndScriptFrame : IAfsReadDfuPackageV1EndScriptFrame
    {
        /// <summary>
        /// Returns the instance itself. Each other As...Frame method here returns null, so a caller
        /// holding this object through a broader type can find its kind with a null check instead
        /// of a cast.
        /// </summary>
        public IAfsReadDfuPackageV1EndScriptFrame AsEndScriptFrame()
        {
            return this;
        }

        /// <summary>
        /// This method and every one below it return null. Asking an EndScript frame for any other
        /// listed kind therefore gives null, not an exception.
        /// </summary>
        public IAfsReadDfuPackageV1BeginFileFrame AsBeginFileFrame()
        {
            return null;
        }

        public IAfsReadDfuPackageV1BeginImagePackageFrame AsBeginImagePackageFrame()
        {
            return null;
        }

        public IAfsReadDfuPackageV1BeginNvmBlockFrame AsBeginNvmBlockFrame()
        {
            return null;
        }

        public IAfsReadDfuPackageV1BeginNvmBlockCopyFrame AsBeginNvmBlockCopyFrame()
        {
            return null;
        }

        public IAfsReadDfuPackageV1BeginNvmBlockDiffFrame AsBeginNvmBlockDiffFrame()
        {
            return null;
        }

        public IAfsReadDfuPackageV1BeginScriptFrame AsBeginScriptFrame()
        {
            return null;
        }

        public IAfsReadDfuPackageV1BeginScriptPackageFrame AsBeginScriptPackageFrame()
        {
            return null;
        }

        public IAfsReadDfuPackageV1BookmarkFrame AsBookmarkFrame()
        {
            return null;
        }

        /// <summary>
        /// Returns null, the same as for the begin and end kinds. A caller that handles DfuPackage
        /// frames must check for null before using the result.
        /// </summary>
        public IAfsReadDfuPackageV1DfuPackageFrame AsDfuPackageFrame()
        {
            return null;
        }

        public IAfsReadDfuPackageV1EmptyFrame AsEmptyFrame()
        {
            return null;
        }

        public IAfsReadDfuPackageV1EndFileFrame AsEndFileFrame()
        {
            return null;
        }

        public IAfsReadDfuPackageV1EndImagePackageFrame AsEndImagePackageFrame()
        {
            return null;
        }

        public IAfsReadDfuPackageV1EndNvmBlockFrame AsEndNvmBlockFrame()
        {
            return null;
        }

        public IAfsReadDfuPackageV1EndNvmBlockCopyFrame AsEndNvmBlockCopyFrame()
        {
            return null;
        }

        public IAfsReadDfuPackageV1EndNvmBlockDiffFrame AsEndNvmBlockDiffFrame()
        {
            return null;
        }

        /// <summary>
        /// The last accessor also returns null. Among the As...Frame methods of this class, only
        /// AsEndScriptFrame returns a non-null value.
        /// </summary>
        public IAfsReadDfuPackageV1EndScriptPackageFrame AsEndScriptPackageFrame()
        {
            return null;
        }
    }
}
