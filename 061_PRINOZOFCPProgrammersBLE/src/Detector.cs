using System;
using System.Collections.Generic;
using System.Globalization;
using System.Threading;
using System.Threading.Tasks;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Common.Logging;
using PRINOZO.FCP.Programmers.Connection;

namespace PRINOZO.FCP.Programmers.BLE
{
    /// <summary>
    /// Discovers programmers that are accessibile via Bluetooth Low-Energy.
    /// </summary>
    /// <typeparam name="TBleProgrammer">Specific type of <c>Programmer</c> for which this detector class is used to discover.</typeparam>
    /// <typeparam name="TBleProgrammerConnection">Specific type of <c>IBleProgrammerConnection</c> used to connect to the <c>TBleProgrammer</c>.</typeparam>
    /// <typeparam name="TTransceiverFactory">Specific type of <c>IBleTransceiverFactory</c> that creates objects to communicate with programmers via BLE.</typeparam>
    public abstract class BleProgrammerDetector<TBleProgrammer, TBleProgrammerConnection, TTransceiverFactory> : ProgrammerHardwareDetector<TBleProgrammer>
        where TBleProgrammer : BleProgrammer
        where TBleProgrammerConnection : class, IBleProgrammerConnection
        where TTransceiverFactory : IBleTransceiverFactory
    {
        /// <summary>
        /// Gets the programmer type description for this programmer type.
        /// </summary>
        protected abstract ProgrammerType ProgrammerTypeName { get; }

        /// <summary>
        /// Creates the programmer object from the BLE transceiver information that was discovered for this detector.
        /// </summary>
        /// <param name="info">BLE transceiver information that was discovered for this detector type.</param>
        /// <returns>An instance of <c>TBleProgrammer</c>.</returns>
        protected abstract TBleProgrammer CreateProgrammer(BleTransceiverInfo info);

        /// <summary>
        /// Please see the base implementation for documentation about this method.
        /// </summary>
        public sealed override bool IsComponentSupportedFor(ProgrammerHardwareDetectionContext context) => context.CommunicationMethods.HasFlag(ProgrammerCommunicationMethods.BLE) || context.ProgrammerTypes.Contains(ProgrammerTypeName);

        /// <summary>
        /// Please see the base implementation for documentation about this method.
        /// </summary>
        public override Task<TBleProgrammer[]> DiscoverHardwareProgrammersAsync(ICategorizedLogger logger, ICommonDataPath commonDataPath, CancellationToken cancellationToken = default) =>
            DiscoverBleProgrammersAsync(logger, cancellationToken);

        private async Task<TBleProgrammer[]> DiscoverBleProgrammersAsync(ICategorizedLogger logger, CancellationToken cancellationToken)
        {
            var res = new List<TBleProgrammer>();
            // Activator needs a public parameterless constructor on TTransceiverFactory, and the
            // generic constraint does not demand one, so a factory without it fails only at run
            // time with MissingMethodException. A fresh factory is built on every discovery pass,
            // so no state carries over between passes.
            var factory = Activator.CreateInstance<TTransceiverFactory>();
            // ConfigureAwait(false) lets the loop below resume on any thread, so CreateProgrammer
            // and the logger must not depend on the caller's synchronization context. Cancellation
            // reaches only the factory call; once the list is returned, the loop runs to
            // completion.
            var transceivers = await factory.GetConnectedTransceiversAsync(cancellationToken).ConfigureAwait(false);
            foreach (var info in transceivers)
            {
                // Invariant culture keeps the logged text the same whatever the machine's locale
                // is.
                logger.Info(string.Format(CultureInfo.InvariantCulture, "Discovered Bluetooth Low-Energy Programmer ({0}) at {1}; type {2}", info.SerialNumber, info.Port, info.BLETransceiverType));
                // Each transceiver yields exactly one programmer, in the order the factory
                // reported them. If CreateProgrammer throws, the whole discovery fails and the
                // programmers already built are not returned.
                res.Add(CreateProgrammer(info));
            }

            // When no transceivers are reported, this returns an empty array rather than null.
            return res.ToArray();
        }

    }

    /// <summary>
    /// Abstracts BLE transceiver selection and construction for BLE programmers.
    /// </summary>
    public abstract class BleTransceiverFactory : IBleTransceiverFactory
    {
        /// <summary>
        /// Gets the type of programmer for which this unit will create connections.
        /// </summary>
        protected abstract ProgrammerType ProgrammerType { get; }

        /// <summary>
        /// Gets an instance of the logging interface.
        /// </summary>
        protected ICategorizedLogger Log { get; }

        /// <summary>
        /// Gets a list of the transceivers that have been discovered.
        /// </summary>
        /// <param name="cancellationToken">Token that can be used to cancel the discovery operation.</param>
        /// <returns>Collection of transceiver descriptions.</returns>
        public abstract Task<IReadOnlyCollection<BleTransceiverInfo>> GetConnectedTransceiversAsync(CancellationToken cancellationToken = default);

        /// <summary>
        /// Given programmer configuration instructions, generates a specific BLE connection.
        /// </summary>
        /// <param name="info">Identifies the programmer for which to create a connection.</param>
        /// <returns>Connection to the hardware transceiver unit; or null when the target is not supported.</returns>
        public abstract Task<IBleProgrammerConnection?> CreateAsync(BleTransceiverInfo info);

        /// <summary>
        /// Initializes a new instance of the <see cref="BleTransceiverFactory" /> class.
        /// </summary>
        public BleTransceiverFactory() : this(null)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="BleTransceiverFactory" /> class.
        /// </summary>
        /// <param name="log">Logging interface to use.</param>
        public BleTransceiverFactory(ICategorizedLogger? log = null)
        {
            // This runs inside the base constructor, before any derived constructor body, so a
            // derived ProgrammerType must not rely on fields the derived class sets in its own
            // constructor. Its ToString() becomes the log category only when no logger is passed
            // in.
            Log = log ?? Logger.Common().BindCategory(ProgrammerType.ToString());
        }
    }
}
