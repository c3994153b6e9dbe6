using PRINOZO.Common.ComponentFramework;
using PRINOZO.FCP.Protocols.Commands;
using PRINOZO.FCP.Protocols.SSI.Wired.Commands;
using PRINOZO.FCP.Protocols.SSI.Wired.Commands.Implementations;

namespace PRINOZO.FCP.Protocols.SSI.Wireless.Commands
{
    /// <summary>
    /// Check if device is performing some process or not.
    /// </summary>
    /// <seealso cref="IBusyStatus" />
    public class WirelessBusyStatus : IBusyStatus
    {
        /// <summary>
        /// Gets the value indicating whether this instance is busy.
        /// </summary>
        /// <value>
        ///   <c>true</c> if this instance is busy; otherwise, <c>false</c>.
        /// </value>
        public bool IsBusy =>
            (_indicatorPlayingStatus != null && _indicatorPlayingStatus.IsIndicatorPlaying) ||
            (_subprogramRunningStatus.IsSubprogramRunning) ||
            (_sineGeneratorActiveStatus != null && _sineGeneratorActiveStatus.IsSineGeneratorActive) ||
            (_toneSequencePlayingStatus != null && _toneSequencePlayingStatus.IsToneSequencePlaying) ||
            (_toneGenerationActiveStatus != null && _toneGenerationActiveStatus.IsToneGenerationActive) ||
            (_indicatorPlaybackActiveStatus != null && _indicatorPlaybackActiveStatus.IsIndicatorPlaybackActive);

        /// <summary>
        /// The indicator playing status.
        /// </summary>
        [NeedsDependency(Required = false)]
        private readonly IIndicatorPlayingStatus _indicatorPlayingStatus;

        /// <summary>
        /// The subprogram running state.
        /// </summary>
        [NeedsDependency]
        private readonly ISubprogramRunningStatus _subprogramRunningStatus;

        /// <summary>
        /// The sine generator active status.
        /// </summary>
        [NeedsDependency(Required = false)]
        private readonly ISineGeneratorActiveStatus _sineGeneratorActiveStatus;

        /// <summary>
        /// The tone sequence playing status.
        /// </summary>
        [NeedsDependency(Required = false)]
        private readonly IToneSequencePlayingStatus _toneSequencePlayingStatus;

        /// <summary>
        /// The tone generation active status.
        /// </summary>
        [NeedsDependency(Required = false)]
        private readonly IToneGenerationActiveStatus _toneGenerationActiveStatus;

        /// <summary>
        /// The indicator playback active status.
        /// </summary>
        [NeedsDependency(Required = false)]
        private readonly IIndicatorPlaybackActiveStatus _indicatorPlaybackActiveStatus;
    }
}
