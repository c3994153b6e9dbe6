using PRINOZO.Common.ComponentFramework;
using PRINOZO.Common.Extensions.System;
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
    /// <seealso cref="WirelessPlayIndicatorCommandV2" />
    public class WirelessPlayIndicatorCommandV3 : PlayIndicatorCommandV2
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
        /// The tone generation active status.
        /// </summary>
        [NeedsDependency] private readonly IToneGenerationActiveStatus _toneGenerationActiveStatus;

        /// <summary>
        /// Initializes a new instance of the <see cref="WirelessPlayIndicatorCommandV3"/> class.
        /// </summary>
        /// <param name="includeRepeatCount">if set to <c>true</c> include repeat count.</param>
        public WirelessPlayIndicatorCommandV3(bool includeRepeatCount = false) : base(includeRepeatCount)
        {
        }

        /// <summary>
        /// Play an indicator in a non-async process.
        /// </summary>
        /// <param name="indicatorCode">The numeric indicator code.</param>
        protected override void PlayIndicator(int indicatorCode)
        {
            // For V3 of the protocol if a sin tone or tone generation is running a indicator should never succeed
            if (_toneGenerationActiveStatus.IsToneGenerationActive)
                throw new InvalidOperationException("Indicator cannot be played while tone generation is active.");

            // No point in waiting again. The base method is validating the arguments anyway.
            base.PlayIndicator(indicatorCode);
            // Waits up to 15 seconds for the busy status to clear; the busy check includes tone
            // generation where that status is injected.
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
            // For V3 of the protocol if a sin tone or tone generation is running a indicator should never succeed
            if (_toneGenerationActiveStatus.IsToneGenerationActive)
                throw new InvalidOperationException("Indicator cannot be played while tone generation is active.");

            // Only the tone generation check guards this path; sine generator status is not
            // consulted in V3.
            await base.StartPlayingIndicatorAsync(indicatorCode, repeatCount).ConfigureAwait(false);
        }
    }
}
