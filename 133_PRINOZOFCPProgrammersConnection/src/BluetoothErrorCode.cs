namespace PRINOZO.FCP.Programmers.Connection
{
    /// <summary>
    /// List of serious Bluetooth exceptions
    /// </summary>
    public enum BluetoothErrorCode : byte
    {
        /// <summary>
        /// Success.
        /// </summary>
        Success = 0x00,
        /// <summary>
        /// Unknown HCI Command.
        /// </summary>
        UnknownHCICommand = 0x01,
        /// <summary>
        /// Unknown connection identifier.
        /// </summary>
        UnknownConnectionIdentifier = 0x02,
        /// <summary>
        /// Hardware failure.
        /// </summary>
        HardwareFailure = 0x03,
        /// <summary>
        /// Page timeout.
        /// </summary>
        PageTimeout = 0x04,
        /// <summary>
        /// Authentication failed.
        /// </summary>
        AuthenticationFailure = 0x05,
        /// <summary>
        /// PIN or key missing.
        /// </summary>
        PINOrKeyMissing = 0x06,
        /// <summary>
        /// Memory capacity exceeded.
        /// </summary>
        MemoryCapacityExceeded = 0x07,
        /// <summary>
        /// Connection timeout.
        /// </summary>
        ConnectionTimeout = 0x08,
        /// <summary>
        /// Connection limit exceeded.
        /// </summary>
        ConnectionLimitExceeded = 0x09,
        /// <summary>
        /// Synchronous connection limit to a device exceeded.
        /// </summary>
        SynchronousConnectionLimitToADeviceExceeded = 0x0A,
        /// <summary>
        /// Connection already exists.
        /// </summary>
        ConnectionAlreadyExists = 0x0B,
        /// <summary>
        /// Command disallowed.
        /// </summary>
        CommandDisallowed = 0x0C,
        /// <summary>
        /// Connection rejected due to limited resources.
        /// </summary>
        ConnectionRejectedLimitedResources = 0x0D,
        /// <summary>
        /// Connection rejected due to security reasons.
        /// </summary>
        ConnectionRejectedSecurityReasons = 0x0E,
        /// <summary>
        /// Connection rejected due to unacceptable BDADDR.
        /// </summary>
        ConnectionRejectedUnacceptableBDADDR = 0x0F,
        /// <summary>
        /// Connection accept timeout exceeded.
        /// </summary>
        ConnectionAcceptTimeoutExceeded = 0x10,
        /// <summary>
        /// Unsupported feature or parameter value.
        /// </summary>
        UnsupportedFeatureOrParameterValue = 0x11,
        /// <summary>
        /// Invalid HCI command parameters.
        /// </summary>
        InvalidHCICommandParameters = 0x12,
        /// <summary>
        /// Remote user terminated connection.
        /// </summary>
        RemoteUserTerminatedConnection = 0x13,
        /// <summary>
        /// Remote device terminated connection due to low resources.
        /// </summary>
        RemoteDeviceTerminatedConnectionLowResources = 0x14,
        /// <summary>
        /// Remote device terminated connection due to power off.
        /// </summary>
        RemoteDeviceTerminatedConnectionPowerOff = 0x15,
        /// <summary>
        /// Connection terminated by local host.
        /// </summary>
        ConnectionTerminatedByLocalHost = 0x16,
        /// <summary>
        /// Repeated attempts.
        /// </summary>
        RepeatedAttempts = 0x17,
        /// <summary>
        /// Pairing not allowed.
        /// </summary>
        PairingNotAllowed = 0x18,
        /// <summary>
        /// Unknown LMP PDU.
        /// </summary>
        UnknownLMPPDU = 0x19,
        /// <summary>
        /// Unsupported remote feature / Unsupported LMP feature.
        /// </summary>
        UnsupportedRemoteFeatureOrUnsupportedLMPFeature = 0x1A,
        /// <summary>
        /// SCO offset rejected.
        /// </summary>
        SCOOffsetRejected = 0x1B,
        /// <summary>
        /// SCO interval rejected.
        /// </summary>
        SCOIntervalRejected = 0x1C,
        /// <summary>
        /// SCO air mode rejected.
        /// </summary>
        SCOAirModeRejected = 0x1D,
        /// <summary>
        /// Invalid LMP parameters / Invalid LL parameters.
        /// </summary>
        InvalidLMPParametersOrInvalidLLParameters = 0x1E,
        /// <summary>
        /// Unspecified error.
        /// </summary>
        UnspecifiedError = 0x1F,
        /// <summary>
        /// Unsupported LMP parameter value / Unsupported LL parameter value.
        /// </summary>
        UnsupportedLMPParameterValueOrUnsupportedLLParameterValue = 0x20,
        /// <summary>
        /// Role change not allowed.
        /// </summary>
        RoleChangeNotAllowed = 0x21,
        /// <summary>
        /// LMP response timeout / LL response timeout.
        /// </summary>
        LMPResponseTimeoutOrLLResponseTimeout = 0x22,
        /// <summary>
        /// LMP error transaction collision / LL procedure collision.
        /// </summary>
        LMPErrorTransactionCollisionOrLLProcedureCollision = 0x23,
        /// <summary>
        /// LMP PDU not allowed.
        /// </summary>
        LMPPDUNotAllowed = 0x24,
        /// <summary>
        /// Encryption mode not acceptable.
        /// </summary>
        EncryptionModeNotAcceptable = 0x25,
        /// <summary>
        /// Link key cannot be changed.
        /// </summary>
        LinkKeyCannotBeChanged = 0x26,
        /// <summary>
        /// Requested QoS not supported.
        /// </summary>
        RequestedQoSNotSupported = 0x27,
        /// <summary>
        /// Instant passed.
        /// </summary>
        InstantPassed = 0x28,
        /// <summary>
        /// Pairing with unit key not supported.
        /// </summary>
        PairingWithUnitKeyNotSupported = 0x29,
        /// <summary>
        /// Different transaction collision.
        /// </summary>
        DifferentTransactionCollision = 0x2A,
        /// <summary>
        /// Reserved 1.
        /// </summary>
        Reserved1 = 0x2B,
        /// <summary>
        /// QoS unacceptable parameter.
        /// </summary>
        QoSUnacceptableParameter = 0x2C,
        /// <summary>
        /// QoS rejected.
        /// </summary>
        QoSRejected = 0x2D,
        /// <summary>
        /// Channel classification not supported.
        /// </summary>
        ChannelClassificationNotSupported = 0x2E,
        /// <summary>
        /// Insufficient security.
        /// </summary>
        InsufficientSecurity = 0x2F,
        /// <summary>
        /// Parameter out of mandatory range.
        /// </summary>
        ParameterOutOfMandatoryRange = 0x30,
        /// <summary>
        /// Reserved 2.
        /// </summary>
        Reserved2 = 0x31,
        /// <summary>
        /// Role switch pending.
        /// </summary>
        RoleSwitchPending = 0x32,
        /// <summary>
        /// Reserved 3.
        /// </summary>
        Reserved3 = 0x33,
        /// <summary>
        /// Reserved slot violation.
        /// </summary>
        ReservedSlotViolation = 0x34,
        /// <summary>
        /// Role switch failed.
        /// </summary>
        RoleSwitchFailed = 0x35,
        /// <summary>
        /// Extended inquiry response too large.
        /// </summary>
        ExtendedInquiryResponseTooLarge = 0x36,
        /// <summary>
        /// Secure simple pairing not supported by host.
        /// </summary>
        SecureSimplePairingNotSupportedByHost = 0x37,
        /// <summary>
        /// Host busy - pairing.
        /// </summary>
        HostBusyPairing = 0x38,
        /// <summary>
        /// Connection rejected due to no suitable channel found.
        /// </summary>
        ConnectionRejectedNoSuitableChannelFound = 0x39,
        /// <summary>
        /// Controller busy.
        /// </summary>
        ControllerBusy = 0x3A,
        /// <summary>
        /// Unacceptable connection parameters.
        /// </summary>
        UnacceptableConnectionParameters = 0x3B,
        /// <summary>
        /// Advertising timeout.
        /// </summary>
        AdvertisingTimeout = 0x3C,
        /// <summary>
        /// Connection terminated due to MIC failure.
        /// </summary>
        ConnectionTerminatedMICFailure = 0x3D,
        /// <summary>
        /// Connection failed to be established or Synchronization timeout.
        /// </summary>
        ConnectionFailedToBeEstablishedOrSynchronizationTimeout = 0x3E,
        /// <summary>
        /// MAC Connection Failed.
        /// </summary>
        MACConnectionFailed = 0x3F,
        /// <summary>
        /// Coarse Clock Adjustment Rejected but Will Try to Adjust Using Clock Dragging.
        /// </summary>
        CoarseClockAdjustmentRejectedWillTryAdjustUsingClockDragging = 0x40,
        /// <summary>
        /// Type 0 Submap Not Defined.
        /// </summary>
        Type0SubmapNotDefined = 0x41,
        /// <summary>
        /// Unknown Advertising Identifier.
        /// </summary>
        UnknownAdvertisingIdentifier = 0x42,
        /// <summary>
        /// Limit Reached.
        /// </summary>
        LimitReached = 0x43,
        /// <summary>
        /// Operation Cancelled by Host.
        /// </summary>
        OperationCancelledByHost = 0x44,
        /// <summary>
        /// Packet Too Long.
        /// </summary>
        PacketTooLong = 0x45
    }
}
