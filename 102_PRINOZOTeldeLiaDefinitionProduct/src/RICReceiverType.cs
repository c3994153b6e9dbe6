namespace PRINOZO.TeldeLia.Definition.ProductStructures
{
    public enum RICReceiverType
    {
        /// <summary>
        /// Values are powers of two, though the enum has no Flags attribute, so combinations print
        /// as numbers.
        /// </summary>
        Unknown = 0,
        StockReceiver = 1,
        CustomReceiver = 2,
        CustomHealthableReceiver = 4,
        StockWithMicReceiver = 8,

        // 065: its spelling
        HealthableReceiver = CustomHealthableReceiver,

        // 097/062: the product selection's names for the declared receivers; RITE_ClosedFit (the closed custom fit) is the
        // custom receiver, None the unset type; RIC, RIC_3 and SIRECT_3 are 062's
        Stock = StockReceiver,
        Custom = CustomReceiver,
        CustomHighReliability = CustomHealthableReceiver,
        StockWithMic = StockWithMicReceiver,
        RITE_ClosedFit = CustomReceiver,
        None = Unknown,
        RIC = 9,
        RIC_3 = 10,
        SIRECT_3 = 11,
    }
}
