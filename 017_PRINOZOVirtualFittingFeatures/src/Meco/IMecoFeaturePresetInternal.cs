using PRINOZO.VirtualFitting.Features.Framework.Adjustments;

namespace PRINOZO.VirtualFitting.Features.Meco
{
    /// <summary>
    /// Provides access to fast compressor gain adjustment
    /// 
    /// This is needed so the Meco IAdjustment extension method public SetCurrentProductPresetValue()
    /// can use PrivateCurrentProductPresetValue
    /// </summary>
    public interface IMecoFeaturePresetInternal
    {
        /// <summary>
        /// Gets the private fast copmressor gain adjustment object  
        /// </summary>
        IAdjustment<int> PrivateFastCompressorGain { get; }
    }
}
