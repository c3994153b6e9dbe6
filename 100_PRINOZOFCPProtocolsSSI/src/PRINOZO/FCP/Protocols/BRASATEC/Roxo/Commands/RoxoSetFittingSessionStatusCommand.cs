/*
 * Switches a Roxo device's fitting session by sending a single-byte slave command whenever the
 * requested type differs from the last one recorded, then updates a status bit held by the base
 * class. The recorded type is seeded lazily from the base FittingSessionType on first use. The bit
 * written and IsPcFittingSessionActive are both negated relative to a PC session.
 */
namespace PRINOZO.FCP.Protocols.BRASATEC.Roxo.Commands
{
    using PRINOZO.Common.ComponentFramework;
    using PRINOZO.Common.Logging;
    using PRINOZO.FCP.Protocols.Commands;
    using PRINOZO.FCP.Protocols.SSI.Wired.Commands;
    using PRINOZO.FCP.Protocols.SSI.Wired.Commands.Implementations;
    using System.Collections.Generic;
    using System.Threading.Tasks;

    public class RoxoSetFittingSessionStatusCommand : FittingSessionStatusCommandBase
    {
        private readonly byte _enableFittingSessionCommandCode;

        [NeedsDependency]
        private readonly ICanExecuteSlaveCommand _connection;

        [NeedsDependency]
        private readonly ICategorizedLogger _logger;

        /// <summary>
        /// Null until the first set call; afterwards it holds the type last sent, so repeated
        /// requests for the same type send nothing.
        /// </summary>
        private FittingSessionType? _currentFittingSessionType;

        protected override IReadOnlyList<FittingSessionType> SupportedFittingSessionTypes { get; } = new List<FittingSessionType>
        {
            FittingSessionType.Unknown,
            FittingSessionType.DSP,
        };

        /// <summary>
        /// The command code defaults to 9 and is sent unchanged for every type switch, whatever the
        /// target type.
        /// </summary>
        public RoxoSetFittingSessionStatusCommand(byte commandCode = 9) : base(0x1000, null)
        {
            _enableFittingSessionCommandCode = commandCode;
        }

        public override bool IsPcFittingSessionActive
        {
            // Negates the base result, matching the negated bit written in
            // InternalSetFittingSessionAsync.
            get => !base.IsPcFittingSessionActive;
        }

        protected override async Task InternalSetFittingSessionAsync(FittingSessionType fittingSessionType)
        {
            if (!_currentFittingSessionType.HasValue)
            {
                _currentFittingSessionType = FittingSessionType;
            }

            if (_currentFittingSessionType == fittingSessionType)
            {
                return;
            }

            // Sent before the recorded type changes, so if this call throws, the old type and bit
            // are kept and the next request sends the command again.
            await _connection.ExecuteSlaveCommandAsync(new[] { _enableFittingSessionCommandCode }, true).ConfigureAwait(false);

            _currentFittingSessionType = fittingSessionType;
            var isActive = fittingSessionType == FittingSessionType.PC;
            _logger.Debug(() => $"Set Fitting Session (!UI Enable) Flag -> {isActive}");
            // Switching to PC clears the bit; any other type sets it.
            SetStatusBit(DefaultPcStatusBit, !isActive);
        }
    }
}
