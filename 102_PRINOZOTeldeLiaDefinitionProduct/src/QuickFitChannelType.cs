namespace PRINOZO.TeldeLia.Definition.ProductStructures
{
    ///<summary>
    ///Quick fit channel types used for normal programs.
    ///</summary>
    public enum QuickFitChannelType
    {
        /// <summary>
        /// Values must match the keys used in IChannelConfiguration.QuickFitChannels.
        /// </summary>
        UltraLow = 0,
        Low = 1,
        High = 2,
        // 096 QuickFit's hover reads the occlusion control's band under this name; its adjustment reads it as UltraLow
        OCSoft = UltraLow,
    }
}
