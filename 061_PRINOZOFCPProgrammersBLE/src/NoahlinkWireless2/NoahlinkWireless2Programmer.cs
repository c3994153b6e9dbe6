/*
 * Represents a Noahlink Wireless 2 transceiver as a programmer and opens connections to it in one
 * of two protocol modes. The OpenAsync overloads funnel into the one that takes a logger and a
 * mode. That overload checks its arguments, logs the chosen mode, and builds either a legacy
 * Nibelung 1 connection or a Nibelung 2 connection that accepts an IRK override. The serial number
 * comes from the transceiver info, and equality and hashing defer to the base class.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Common.Logging;
using PRINOZO.Common.Extensions.System;
using PRINOZO.FCP.Programmers.Connection;
using PRINOZO.FCP.Programmers.Connection.SecurityManager;
using PRINOZO.FCP.ProgrammerSDK.BLE.Framework;
using PRINOZO.FCP.Programmers.BLE.NoahlinkWireless2.Enums;
using System.ComponentModel.Design;
using Nibelung2.CPD.Device;
using Microsoft.Extensions.Logging;
using System.Runtime.CompilerServices;

namespace PRINOZO.FCP.Programmers.BLE.NoahlinkWireless2
{
    /// <summary>
    /// <para>Implementation of a Programmer backed by a Noahlink Wireless 2 programmer device.</para>
    /// 
    /// <para>This class supports multiple versions of the Nibelung protocol over the Noahlink Wireless 2.<br/>
    /// The connection type is adjustable with <see cref="OpenAsync(ICommonDataPath, PRINOZO.Common.Logging.Logger, NoahlinkWireless2Mode, CancellationToken, IIdentityResolvingKeyCollection)"/></para>
    /// </summary>
    public class NoahlinkWireless2Programmer : BleProgrammer, IEquatable<NoahlinkWireless2Programmer>, INoahlinkWireless2Programmer, IBleLogger
    {
        /// <summary>
        /// Passed to the base constructor so every instance reports the Noahlink Wireless 2
        /// programmer type.
        /// </summary>
        internal static readonly ProgrammerType _nlw2ProgrammerTypeName = ProgrammerType.NoahlinkWireless2;

        public NoahlinkWireless2Programmer(BleTransceiverInfo transceiverInfo)
            : base(transceiverInfo, _nlw2ProgrammerTypeName)
        {
        }

        /// <summary>
        /// Taken on each read from the transceiver info handed to the constructor.
        /// </summary>
        public override string Serial => TransceiverInfo.SerialNumber;

        public Task<IProgrammerConnection> OpenAsync(ICommonDataPath commonDataPath, 
                                                     NoahlinkWireless2Mode noahlinkWireless2Mode = NoahlinkWireless2Mode.ProductionNibelung2Mode,
                                                     CancellationToken cancellationToken = default,
                                                     IIdentityResolvingKeyCollection programmerIrkOverride = null)
        {
            // Supplies the common logger so callers without one can still open a connection; the
            // other arguments pass through unchanged.
            return OpenAsync(commonDataPath,
                             Logger.Common(),
                             noahlinkWireless2Mode,
                             cancellationToken,
                             programmerIrkOverride);
        }

        public async Task<IProgrammerConnection> OpenAsync(ICommonDataPath commonDataPath,
                                                           Logger logger,
                                                           NoahlinkWireless2Mode noahlinkWireless2Mode = NoahlinkWireless2Mode.ProductionNibelung2Mode,
                                                           CancellationToken cancellationToken = default,
                                                           IIdentityResolvingKeyCollection programmerIrkOverride = null)
        {
            // Both null checks run before anything is logged or any connection is attempted.
            commonDataPath.ThrowIfNull(nameof(commonDataPath));
            logger.ThrowIfNull(nameof(logger));

            // Logged before the mode is checked, so an undefined mode still appears in the log
            // ahead of the exception.
            Log($"The {nameof(NoahlinkWireless2Programmer)} is being opened in {noahlinkWireless2Mode}.", "OpenAsync");
            // Legacy mode ignores programmerIrkOverride, and only the Nibelung 2 path receives it.
            // Both paths get a logger bound to this class's name. Any other enum value, such as
            // one cast from an integer, throws ArgumentException.
            return noahlinkWireless2Mode switch
            {
                NoahlinkWireless2Mode.LegacyNibelung1BackwardsCompatibilityMode =>
                    await NoahlinkWireless.NoahlinkWirelessProgrammerConnection.CreateAsync(TransceiverInfo, logger.BindCategory(nameof(NoahlinkWireless2Programmer))).ConfigureAwait(false),
                NoahlinkWireless2Mode.ProductionNibelung2Mode =>
                    await NoahlinkWireless2ProgrammerConnection.CreateAsync(TransceiverInfo, logger.BindCategory(nameof(NoahlinkWireless2Programmer)),
                                                                            programmerIrkOverride).ConfigureAwait(false),
                _ => throw new ArgumentException($"Invalid {nameof(NoahlinkWireless2Mode)} ({noahlinkWireless2Mode})"),
            };
        }

        /// <summary>
        /// The base-class entry point always opens in production Nibelung 2 mode with no IRK
        /// override.
        /// </summary>
        public override Task<IProgrammerConnection> OpenAsync(ICommonDataPath commonDataPath, Logger logger, CancellationToken cancellationToken = default)
        {
            return OpenAsync(commonDataPath,
                             logger,
                             NoahlinkWireless2Mode.ProductionNibelung2Mode,
                             cancellationToken);
        }

        public override string ToString()
        {
            return "Noahlink Wireless 2 Programmer";
        }

        /// <summary>
        /// Defers to the base class, as both Equals overloads also do.
        /// </summary>
        public override int GetHashCode()
        {
            return base.GetHashCode();
        }

        public override bool Equals(object obj)
        {
            // An object of any other type becomes null through the cast and is handed to the typed
            // overload.
            return Equals(obj as NoahlinkWireless2Programmer);
        }

        public bool Equals(NoahlinkWireless2Programmer other)
        {
            return base.Equals(other);
        }

        public string Log(string log, [CallerMemberName] string method = "")
        {
            // GetType gives the runtime type, so a subclass logs under its own name; from
            // OpenAsync the line reads NoahlinkWireless2Programmer.OpenAsync : message.
            return BLELogging.LogString($"{GetType().Name}.{method} : {log}", true);
        }
    }
}
