using PRINOZO.Common.Logging;
using PRINOZO.Common.ComponentFramework;
using PRINOZO.FCP.Protocols.Commands;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace PRINOZO.FCP.Protocols.SSI.Wired.Commands.Implementations
{
    /// <summary>
    /// Represents an implementation of a command used to set fitting session
    /// type.
    /// </summary>
    public class SetFittingSessionStatusCommand : FittingSessionStatusCommandBase
    {
        /// <summary>
        /// The enable fitting session command code.
        /// </summary>
        public static readonly byte EnableFittingSessionCommandCode = 0x09;

        /// <inheritdoc />
        protected override IReadOnlyList<FittingSessionType> SupportedFittingSessionTypes { get; }

        /// <summary>
        /// Initializes a new instance of the <see cref="SetFittingSessionStatusCommand" /> class.
        /// </summary>
        /// <param name="supportedFittingSessionTypes">Fitting session types that are supported
        /// by all revisions.</param>
        /// <param name="pcStatusBit">Status bit used to indicate PC fitting session.</param>
        /// <param name="mobileStatusBit">Status bit used to indicate Mobile fitting session.</param>
        public SetFittingSessionStatusCommand(
            IReadOnlyList<FittingSessionType> supportedFittingSessionTypes = null,
            ulong pcStatusBit = 0x1000,
            ulong? mobileStatusBit = null)
            : base(pcStatusBit, mobileStatusBit)
        {
            // A null list falls back to all four session types; an empty list is kept as given, so
            // no type would be supported.
            if (supportedFittingSessionTypes == null)
            {
                supportedFittingSessionTypes = new[]
                {
                    FittingSessionType.None,
                    FittingSessionType.PC,
                    FittingSessionType.MobileBasic,
                    FittingSessionType.MobileProgramming
                };
            }

            SupportedFittingSessionTypes = supportedFittingSessionTypes;
        }

        [NeedsDependency]
        private readonly ICanExecuteSlaveCommand _connection;

        [NeedsDependency]
        private readonly ICategorizedLogger _logger;

        /// <inheritdoc />
        protected override async Task InternalSetFittingSessionAsync(
            FittingSessionType fittingSessionType)
        {
            // The session type is sent as its enum value cast to one byte, so every supported
            // value must fit in 0-255.
            await _connection.ExecuteSlaveCommandAsync(
                new byte[]
                {
                    EnableFittingSessionCommandCode,
                    (byte)fittingSessionType
                },
                true)
                .ConfigureAwait(false);

            // The lambda is only evaluated when debug logging builds the message, and the log line
            // is written only after the command has completed.
            _logger.Debug(() => "Set Fitting Session Flag -> " + fittingSessionType);
        }
    }
}
