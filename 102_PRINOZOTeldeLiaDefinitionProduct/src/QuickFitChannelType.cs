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
        // 096 QuickFit: the occlusion control channels (next number)
        OCSoft = 3,
    }
}
