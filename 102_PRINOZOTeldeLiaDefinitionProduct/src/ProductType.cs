namespace PRINOZO.TeldeLia.Definition.ProductStructures
{
    /// <summary>
    /// Unknown is zero, so an unset value is neither Custom nor Standard.
    /// </summary>
    public enum ProductType
    {
        Unknown = 0,

        Custom = 1,

        Standard = 2,

        // Product types the fitting services, indicators and best fit (054, 039, 004) compare with;
        // no product record of this source holds them.
        ITC = 3,
        SoundTip = 4,
        OtcPsap = 5,
        CipherCustom = 6,
        PrivateTransmitter = 7,
        T = 8,

        // 065: a kind it compares with
        Ric = 9,

        // 052: members the MVC controllers and models name
        Stock = Standard,

        // 097: the kind whose acoustic options show earpiece pictures
        Bte = 10,

        // 042 StartFittingStateMachine/Commands: the product kinds the acoustic-option state and the fitting launch single out
        DAC = 11,
        ComfortPlus = 12,
    }
}
