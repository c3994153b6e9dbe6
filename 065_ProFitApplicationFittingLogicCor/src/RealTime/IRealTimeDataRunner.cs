using PRINOZO.Common.ComponentFramework.Data;
using ProFit.Application.FittingLogicCore.Managers;

namespace ProFit.Application.FittingLogicCore.RealTime
{
    /// <summary>
    /// Interface that defines the methods a class must implement to facilitate regular
    /// calls to the virtual hearing aid RealTime methods.
    /// </summary>
    public interface IRealTimeDataRunner
    {
        /// <summary> 
        /// Indicates whether the monaural psuedo-binaural instances' VHA DB object exposes real-time functionality.
        /// </summary>
        bool IsRealTimeDataSupported { get; }

        /// <summary>
        /// Indicates whether real-time data can be started.
        /// <para>
        /// Returns true if IsRealTimeDataSupported is true and there is at least one preset per each available hearing aid
        /// that includes an environment configured for real-time data collection (or IsCrossPreset is true).
        /// </para>
        /// </summary>
        bool CanStartRealTimeData { get; }

        /// <summary>
        /// Gets or sets a value indicating whether the pseudo binaural instance is calling RealTime on its virtual hearing aid.
        /// <para>
        /// Should only be true if and only if CanStartRealTimeData is true.
        /// </para>
        /// <para>
        /// Implementations should call stop if set to false and Hardware state pipeline is HardwareState.NotLimited
        /// </para>
        /// <para>
        /// The implementation should use the setter to stop the run loop and call setter with true to start the run loop.
        /// </para>
        /// </summary>
        bool IsRunning { get; set; }

        /// <summary>
        /// True if exception occurs when getting realtime data. This is for hearing aid with REM card inserted.
        /// </summary>
        bool ExceptionOccurred { get; }

        /// <summary>
        /// Event that is raised whenever the running state changes
        /// </summary>
        event EventHandler? RunningStateChanged;

        /// <summary>
        /// Event that is raised every 500ms each time new data is read from the virtual hearing aids, but ONLY
        /// if the hardware state pipeline is HardwareState.NotLimited.
        /// </summary>
        event EventHandler<RealTimeDataAvailableEventArgs>? RealTimeDataAvailable;

        /// <summary>
        /// Calling Start will begin retrieving real-time data, but ONLY if CanStartRealTimeData is true and the hardware state pipeline is HardwareState.NotLimited
        ///  </summary>
        /// <param name="cancellationToken"> passed into Task that contains loop to stop if desired, though the real stop logic is in StopRealTimeDataRunLoop method.</param>
        void StartRealTimeData(CancellationToken cancellationToken);


        /// <summary>
        /// Stops real-time data from being retrieved.
        /// </summary>
        void StopRealTimeData();
    }
}
