namespace PRINOZO.Fitting.Services.DataLog.GlobalData
{
    using Framework;
    using VirtualFitting.ComponentFramework.Data;
    using System;
    using System.Collections.Generic;

    /// <summary>
    /// Computes and holds data log streaming stastistics.
    /// </summary>
    public interface IStreamingDataLogService : IDataLogService
    {
        /// <summary>
        /// Gets the average daily streaming usage time.
        /// </summary>
        TimeSpan AverageDailyStreamingUsage { get; }

        /// <summary>
        /// Gets the number of hours streaming time.
        /// </summary>
        TimeSpan AidStreamTime { get; }

        /// <summary>
        /// Gets the streaming volume-control positions placed in buckets serperated by input type.
        /// These buckets are the following: SLPA (12), Internal Pairing (24), BLE Devices (36), and RF (48).
        /// </summary>
        List<int> AccessoryVolumePerInputType { get; }
    }
}
