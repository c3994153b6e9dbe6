namespace ProFit.Application.FittingLogicCore.Managers.DataInjection
{
    /// <summary>
    /// This the base class for all data that is loaded by the /data folder
    /// for a specific type.
    /// </summary>
    public interface ILoadedData
    {
        /// <summary>
        /// Gets the pretty print string for debugging
        /// </summary>
        string PrettyPrintString { get; }
    }
}
