namespace ProFit.Application.FittingLogicCore.LongRunningProcess.FbcInitialization
{
    /// <summary>
    /// The vent vector table a simulated device's vent is read from (VentVectorRic,
    /// VentVectorStockCic, VentVectorCustom).
    /// </summary>
    public enum VentOutDictionarySource
    {
        Ric,
        StockCic,
        Custom,

        /// <summary>The RIC table, as picked for the Bte440 shell.</summary>
        CoreI = Ric,
    }
}
