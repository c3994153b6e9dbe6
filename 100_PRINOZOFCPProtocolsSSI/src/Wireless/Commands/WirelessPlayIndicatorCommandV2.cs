using PRINOZO.Common.ComponentFramework;
using PRINOZO.FCP.Programmers;
using PRINOZO.FCP.Protocols.Commands;
using PRINOZO.FCP.Protocols.SSI.Wired.Commands;
using PRINOZO.FCP.Protocols.SSI.Wired.Commands.Implementations;
using System;
using System.Threading.Tasks;

namespace PRINOZO.FCP.Protocols.SSI.Wireless.Commands
{
    /// <summary>
    /// Command for playing an indicator on a wireless device.
    /// </summary>
    /// <seealso cref="PRINOZO.FCP.Protocols.SSI.Wired.Commands.Implementations.PlayIndicatorCommandV2" />
    public class WirelessPlayIndicatorCommandV2 : PlayIndicatorCommandV2
    {
        /// <summary>
        /// The device queue.
        /// </summary>
        [NeedsDependency] private readonly ITaskQueue _deviceQueue;

        /// <summary>
        /// The busy state command.
        /// </summary>
        [NeedsDependency] private readonly IBusyStatus _busyStatus;

        /// <summary>
        /// The refresh status command.
        /// </summary>
        [NeedsDependency] private readonly IRefreshStatusCommand _refreshCommand;

        /// <summary>
        /// The sin generator active status.
        /// </summary>
        [NeedsDependency] private readonly ISineGeneratorActiveStatus _sineGeneratorActiveStatus;

        /// <summary>
        /// Initializes a new instance of the <see cref="WirelessPlayIndicatorCommandV2"/> class.
        /// </summary>
        /// <param name="includeRepeatCount">if set to <c>true</c> include repeat count.</param>
        public WirelessPlayIndicatorCommandV2(bool includeRepeatCount = false) : base(includeRepeatCount)
        {
        }

        /// <summary>
        /// Play an indicator in a non-async process.
        /// </summary>
        /// <param name="indicatorCode">The numeric indicator code.</param>
        protected override void PlayIndicator(int indicatorCode)
        {
            // For V1 and V2 of the protocol if a sin tone is running a indicator should never succeed
            if (_sineGeneratorActiveStatus.IsSineGeneratorActive)
                throw new InvalidOperationException("Indicator cannot be played while sine generation is active.");

            // No point in waiting again. The base method is validating the arguments anyway
            base.PlayIndicator(indicatorCode);
            // Blocks for up to 15 seconds until the busy status clears, so the synchronous call
            // returns only after playback ends.
            _refreshCommand.WaitForNotBusy(_busyStatus, TimeSpan.FromSeconds(15), _deviceQueue);
        }

        /// <summary>
        /// Start playing an indicator asynchronously.
        /// </summary>
        /// <param name="indicatorCode">The numeric indicator code.</param>
        /// <param name="repeatCount">The repeat count (0 to 255).</param>
        /// <returns>Task[void].</returns>
        protected override async Task StartPlayingIndicatorAsync(int indicatorCode, int repeatCount)
        {

            // For V1 and V2 of the protocol if a sin tone is running a indicator should never succeed
            if (_sineGeneratorActiveStatus.IsSineGeneratorActive)
                throw new InvalidOperationException("Indicator cannot be played while sine generation is active.");

            // Returns once playback is started, without waiting for busy to clear.
            await base.StartPlayingIndicatorAsync(indicatorCode, repeatCount).ConfigureAwait(false);
        }
    }
}
