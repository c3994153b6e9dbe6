namespace PRINOZO.VirtualFitting.Features.Meco.Implementation
{
    /// <summary>
    /// MECO's Fast Compressor Lable Option
    /// </summary>
    // DO NOT CHANGE THESE VALUES - they are values that have been placed in the instrument. Add to the end if you must.
    public enum MecoFastCompressorLabelOption
    {
        /// <summary>   
        /// Fast compressor used is the Consonent Enhancement.
        /// </summary>
        ConsonantEnhancement = 0,

        /// <summary>
        /// Fast compressor used is the DualCompressor.
        /// </summary>
        DualCompressor = 1,

        /// <summary>
        /// Fast compressor used is the Dnn Dual Compressor
        /// </summary>
        DnnDualCompressor = 2
    }
}
