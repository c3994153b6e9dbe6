namespace PRINOZO.Fitting.Services.DataLog
{
    using System.Threading.Tasks;
    using Framework;
    using VirtualFitting.ComponentFramework.Data;

    /// <summary>
    /// Serializable DataLogs which will pull their underlying information
    /// from existing serializable services should implement this interface.
    /// This means the information being delivered via the virtual fitting XML stream
    /// is not coming from the firmware - but instead from existing virtual fitting
    /// services.
    /// </summary>
    public interface IDataLogService : IFittingService, ISerializable
    {
        /// <summary>
        /// Gets a value indicating whether or not this data log has been filled
        /// with data from firmware or generic data.
        /// </summary>
        bool IsDataSimulated { get; }

        /// <summary>
        /// Gets a value indicating whether or not this data log has been filled
        /// at all.  This means it could be filled with both real firmware data
        /// and simulated generic data.  Simulated data is always available for all
        /// parameters to make display easier, so a value for simulation should be
        /// present no matter what. 
        /// </summary>
        bool IsDataRetrieved { get; }

        /// <summary>
        /// Retrieves the latest data log from the FCP, then calculates statistics.
        /// </summary> 
        /// <returns>Task which refreshes the data log by recomputing it.</returns>
        Task RefreshDataLogAsync();
    }
}
