namespace PRINOZO.FCP.Protocols.SSI.Wired
{
    using System;

    /// <summary>
    /// Provides binary data for the Type 36 GET_STATISTICS SLAVE_CMD.
    /// </summary>
    [Serializable]
    public class WirelessStatistics
    {
        /// <summary>
        /// Gets or sets the broadcast packets received.
        /// </summary>
        /// <value>
        /// The broadcast packets received.
        /// </value>
        public ushort BroadcastPacketsReceived { get; set; }

        /// <summary>
        /// Gets or sets the unicast packets received.
        /// </summary>
        /// <value>
        /// The unicast packets received.
        /// </value>
        public ushort UnicastPacketsReceived { get; set; }

        /// <summary>
        /// Gets or sets the packets received.
        /// </summary>
        /// <value>
        /// The packets received.
        /// </value>
        public ushort PacketsReceived { get; set; }

        /// <summary>
        /// Gets or sets the packets received with uncorrectable payload.
        /// </summary>
        /// <value>
        /// The packets received with uncorrectable payload.
        /// </value>
        public ushort PacketsReceivedWithUncorrectablePayload { get; set; }

        /// <summary>
        /// Gets or sets the wim receiver errors encountered.
        /// </summary>
        /// <value>
        /// The wim receiver errors encountered.
        /// </value>
        public ushort WimReceiveErrors { get; set; }

        /// <summary>
        /// Gets or sets the duplicate packets received.
        /// </summary>
        /// <value>
        /// The duplicate packets received.
        /// </value>
        public ushort DuplicatePacketsReceived { get; set; }

        /// <summary>
        /// Gets or sets the unique packets received.
        /// </summary>
        /// <value>
        /// The unique packets received.
        /// </value>
        public ushort UniquePacketsReceived { get; set; }

        /// <summary>
        /// Gets or sets the out of order packets received.
        /// </summary>
        /// <value>
        /// The out of order packets received.
        /// </value>
        public ushort OutOfOrderPacketsReceived { get; set; }

        /// <summary>
        /// Gets or sets the messages received.
        /// </summary>
        /// <value>
        /// The messages received.
        /// </value>
        public ushort MessagesReceived { get; set; }

        /// <summary>
        /// Gets or sets the echo messages processed.
        /// </summary>
        /// <value>
        /// The echo messages processed.
        /// </value>
        public ushort EchoMessagesProcessed { get; set; }

        /// <summary>
        /// Gets or sets the read setup messages processed.
        /// </summary>
        /// <value>
        /// The read setup messages processed.
        /// </value>
        public ushort ReadSetupMessagesProcessed { get; set; }

        /// <summary>
        /// Gets or sets the read messages processed.
        /// </summary>
        /// <value>
        /// The read messages processed.
        /// </value>
        public ushort ReadMessagesProcessed { get; set; }

        /// <summary>
        /// Gets or sets the unknown hac messages processed.
        /// </summary>
        /// <value>
        /// The unknown hac messages processed.
        /// </value>
        public ushort UnknownHacMessagesProcessed { get; set; }

        /// <summary>
        /// Gets or sets the universal imm SSI hac messages processed.
        /// </summary>
        /// <value>
        /// The universal imm SSI hac messages processed.
        /// </value>
        public ushort UniversalImmSsiHacMessagesProcessed { get; set; }

        /// <summary>
        /// Gets or sets the mmp discovery messages processed.
        /// </summary>
        /// <value>
        /// The mmp discovery messages processed.
        /// </value>
        public ushort MmpDiscoveryMessagesProcessed { get; set; }

        /// <summary>
        /// Gets or sets the mmp channel change messages processed.
        /// </summary>
        /// <value>
        /// The mmp channel change messages processed.
        /// </value>
        public ushort MmpChannelChangeMessagesProcessed { get; set; }

        /// <summary>
        /// Gets or sets the mmp link resync messages processed.
        /// </summary>
        /// <value>
        /// The mmp link resync messages processed.
        /// </value>
        public ushort MmpLinkResyncMessagesProcessed { get; set; }

        /// <summary>
        /// Gets or sets the unknown mmp messages processed.
        /// </summary>
        /// <value>
        /// The unknown mmp messages processed.
        /// </value>
        public ushort UnknownMmpMessagesProcessed { get; set; }

        /// <summary>
        /// Gets or sets the packets transmitted.
        /// </summary>
        /// <value>
        /// The packets transmitted.
        /// </value>
        public ushort PacketsTransmitted { get; set; }

        /// <summary>
        /// Gets or sets the CSMA timeouts.
        /// </summary>
        /// <value>
        /// The CSMA timeouts.
        /// </value>
        public ushort CsmaTimeouts { get; set; }

        /// <summary>
        /// Gets or sets the messages transmitted.
        /// </summary>
        /// <value>
        /// The messages transmitted.
        /// </value>
        public ushort MessagesTransmitted { get; set; }

        /// <summary>
        /// Gets or sets the ack timeouts.
        /// </summary>
        /// <value>
        /// The ack timeouts.
        /// </value>
        public ushort AckTimeouts { get; set; }

        /// <summary>
        /// Gets or sets the write with setup messages processed.
        /// </summary>
        /// <value>
        /// The write with setup messages processed.
        /// </value>
        public ushort WriteWithSetupMessagesProcessed { get; set; }

        /// <summary>
        /// Gets or sets the write with response messages processed.
        /// </summary>
        /// <value>
        /// The write with response messages processed.
        /// </value>
        public ushort WriteWithResponseMessagesProcessed { get; set; }

        /// <summary>
        /// Gets or sets the write with status messages processed.
        /// </summary>
        /// <value>
        /// The write with status messages processed.
        /// </value>
        public ushort WriteWithStatusMessagesProcessed { get; set; }

        /// <summary>
        /// Gets or sets the wireless send status messages processed.
        /// </summary>
        /// <value>
        /// The wireless send status messages processed.
        /// </value>
        public ushort WirelessSendStatusMessagesProcessed { get; set; }

        /// <summary>
        /// Gets or sets the dwell timeout on active channel.
        /// </summary>
        /// <value>
        /// The dwell timeout on active channel.
        /// </value>
        public ushort DwellTimeoutOnActiveChannel { get; set; }

        /// <summary>
        /// Gets or sets the dwell timeout on first alternate channel.
        /// </summary>
        /// <value>
        /// The dwell timeout on first alternate channel.
        /// </value>
        public ushort DwellTimeoutOnFirstAlternateChannel { get; set; }

        /// <summary>
        /// Gets or sets the dwell timeout on second alternate channel.
        /// </summary>
        /// <value>
        /// The dwell timeout on second alternate channel.
        /// </value>
        public ushort DwellTimeoutOnSecondAlternateChannel { get; set; }

        /// <summary>
        /// Gets or sets the await timeout during channel changes.
        /// </summary>
        /// <value>
        /// The await timeout during channel changes.
        /// </value>
        public ushort AwaitTimeoutDuringChannelChanges { get; set; }

        /// <summary>
        /// Gets or sets the sleep metric.
        /// </summary>
        /// <value>
        /// The sleep metric.
        /// </value>
        public ushort SleepMetric { get; set; }

        /// <summary>
        /// Gets or sets the mmp connection maintenance messages processed.
        /// </summary>
        /// <value>
        /// The mmp connection maintenance messages processed.
        /// </value>
        public ushort MmpConnectionMaintenanceMessagesProcessed { get; set; }

        /// <summary>
        /// Gets or sets the hac packets ignored.
        /// </summary>
        /// <value>
        /// The hac packets ignored.
        /// </value>
        public ushort HacPacketsIgnored { get; set; }

        /// <summary>
        /// Gets or sets the unexpected extended messages.
        /// </summary>
        /// <value>
        /// The unexpected extended messages.
        /// </value>
        public ushort UnexpectedExtendedMessages { get; set; }

        /// <summary>
        /// Gets or sets the transaction restarts.
        /// </summary>
        /// <value>
        /// The transaction restarts.
        /// </value>
        public ushort TransactionRestarts { get; set; }

        /// <summary>
        /// Gets or sets the unexpected acks.
        /// </summary>
        /// <value>
        /// The unexpected acks.
        /// </value>
        public ushort UnexpectedAcks { get; set; }
    }
}
