using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.TeldeLia.Definition.ProductStructures;
using System;
using System.Threading;
using System.Threading.Tasks;

namespace PRINOZO.FCP.FirmwareServices.DigitalRecieverIdentification
{
    /// <summary>
    /// Presence detection and identification memory access for a digital receiver on one device
    /// connection.
    /// </summary>
    public interface IDigitalReceiverIdentification
    {
        /// <summary>
        /// Reads the digital receiver's information and determines which fields are populated.
        /// </summary>
        /// <param name="confirmReceiverPresenceBeforeReading">True if the receiver detected status must be <see cref="Protocols.Piccolo.Generated.IRicGetStatusV1Response">RicGetStatus</see> must be read before memory; otherwise false. Defaults to true.</param>
        /// <param name="maxWaitForReceiverPresent">The maximum length of time to wait for a receiver to be present when the reveiver is not already present. If the status is already present, this parameter has no function. If receiver is not present and receiver location occurs during the timeout, receiver identification (min 14ms) time plus intial read of the receiver detected status flag is incurred. Uses the defualt CancellationToken (does not time out until the event arives).</param>
        /// <param name="cancellationToken">A <see cref="CancellationToken"/> for cancelling the method action.</param>
        /// <returns>An <see cref="IDigitalReceiverData"/> containing the receiver memory data.</returns>
        Task<IDigitalReceiverData> ReadDigitalReceiverInformationAsync(bool confirmReceiverPresenceBeforeReading = true,
            CancellationToken cancellationToken = default(CancellationToken),
            TimeSpan? maxWaitForReceiverPresent = null,
            params ReceiverDataAreaType[] requiredReceiverDataAreaValueTypes);

        /// <summary>
        /// Reads the digital receiver's information and determines which fields are populated.
        /// </summary>
        /// <param name="confirmReceiverPresenceBeforeReading">True if the receiver detected status must be <see cref="Protocols.Piccolo.Generated.IRicGetStatusV1Response">RicGetStatus</see> must be read before memory; otherwise false. Defaults to true.</param>
        /// <param name="maxWaitForReceiverPresent">The maximum length of time to wait for a receiver to be present when the reveiver is not already present. If the status is already present, this parameter has no function. If receiver is not present and receiver location occurs during the timeout, receiver identification (min 14ms) time plus intial read of the receiver detected status flag is incurred. Uses the defualt CancellationToken (does not time out until the event arives).</param>
        /// <param name="cancellationToken">A <see cref="CancellationToken"/> for cancelling the method action.</param>
        /// <returns>An <see cref="IDigitalReceiverData"/> containing the receiver memory data.</returns>
        Task<IDigitalReceiverData> ReadDigitalReceiverInformationAsync(bool confirmReceiverPresenceBeforeReading = true,
            CancellationToken cancellationToken = default(CancellationToken),
            TimeSpan? maxWaitForReceiverPresent = null,
            bool allowUnprogrammedReceivers = false);

        /// <summary>
        /// Determines whether a digital receiver is detected.
        /// </summary>
        /// <param name="maxWaitForReceiverPresent">The maximum wait for receiver present. If null no Timeout will be used.</param>
        /// <param name="cancellationToken">A <see cref="CancellationToken"/> for cancelling the method action.</param>
        Task<bool> GetIsReceiverPresentAsync(CancellationToken cancellationToken = default(CancellationToken), TimeSpan? maxWaitForReceiverPresent = null);

        /// <summary>
        /// The argument is the new detected state, raised only when that state differs from the
        /// last one known.
        /// </summary>
        event EventHandler<bool> ReceiverPresentChanged;

        /// <summary>
        /// Ensures device events are subscribed so presence changes arrive without polling.
        /// </summary>
        Task SubscribeToReceiverStatusChangedEventsIfNeededAsync();

        Task InitializeCustomCasedReceiverPowerSettingAsync(IDigitalReceiverData digitalReceiverData, ReceiverPowerLevel powerLevel,
            CustomCasedReceiverModel model);
    }
}
