using ProFit.Framework.Components;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Fitting.Services.RealTime;
using ProFit.Application.FittingLogicCore.Managers;

namespace ProFit.Application.FittingLogicCore.RealTime
{
    /// <summary>
    /// This interface describe real-time services that we need the virtual
    /// hearing aid to provide.  Some of these services may be virtual.
    /// </summary>
    public interface IRealTimeManager
    {
        /// <summary>
        /// Raised when the set of sides that support real-time data changes.
        /// </summary>
        event EventHandler? RealTimeSupportedSideChanged;
        /// <summary>
        /// Carries the new data in the event arguments; handlers should keep their work short.
        /// </summary>
        event RealTimeDataAvailableHandler? RealTimeDataAvailable;

        /// <summary>
        /// Gets a value indicating whether or not Real-Time Data is supported for this instrument.
        /// </summary>
        bool IsRealTimeFeatureSupported { get; }

        /// <summary>
        /// Returns if this device supports streaming real-time data.
        /// </summary>
        bool IsLiveRealTimeDataSupported { get; }

        /// <summary>
        /// Real-time support can change with the current state. Check this before starting on a
        /// side.
        /// </summary>
        bool IsRealTimeAvailableInCurrentState(FittingSide side);

        /// <summary>
        /// Paused, running or not running, tracked per ear and combined for both.
        /// </summary>
        IReadOnlyBinauralValueCalculator<RealTimeStatus> RealTimeRunnerStatus { get; }

        /// <summary>
        /// returns the last call to the VHA RealTime method on the VHA
        /// object on the designated HearingAid
        /// </summary>
        /// <param name="side">The designated HearingAid</param>
        /// <returns>the realtime data that represents what is going on in memory cache </returns>
        IRealTimeDataAcousticView GetLastReadDataPoints(Side side);
        
        /// <summary>
        /// Result is false if real-time could not start for the given side.
        /// </summary>
        Task<bool> StartRealTimeForFittingSideAsync(FittingSide side);

        /// <summary>
        /// Stops real-time data on this side
        /// </summary>
        void StopRealTimeForFittingSide(FittingSide side);

        /// <summary>
        /// Stops all real-time data across all sides
        /// </summary>
        void StopAllRealTimeRequests();

        /// <summary>
        /// Pauses real-time data. Status of the real-time runner will be changed to paused.
        /// This method will be used when the hardware state pipeline changes to HardwareState.Limited.
        /// </summary>
        void PauseRealTimeData();

        /// <summary>
        /// Resume real-time data on designated side.
        /// </summary>
        /// <param name="resumeSide">The side that is being resumed.</param>
        void ResumeRealTimeData(FittingSide resumeSide);
    }
}
