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
    }
}
