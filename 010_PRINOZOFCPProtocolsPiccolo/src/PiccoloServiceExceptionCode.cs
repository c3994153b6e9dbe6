namespace PRINOZO.FCP.Protocols.Piccolo
{
    /// <summary>
    /// Piccolo service exception codes.
    /// </summary>
    public enum PiccoloServiceExceptionCode
    {
        //// Common exceptions
        /// <summary>
        /// The piccolo service exception code has not been mapped to anything else and is unhandled.
        /// </summary>
        UnhandledCase = 0x0000,

        /// <summary>
        /// Result for feature that is not yet implemented.
        /// </summary>
        NotImplemented = 0x0001,
        /// <summary>
        /// Internat error has occurred.
        /// </summary>
        InternalError = 0x0002,

        /// <summary>
        /// Result for feature that is not yet supported.
        /// </summary>
        NotSupported = 0x0003,

        /// <summary>
        /// An invalid handle has been used in the request.
        /// </summary>
        InvalidHandle = 0x0004,

        /// <summary>
        /// Set to indicate a parameter was out of range.
        /// </summary>
        OutOfRange = 0x0005,

        /////////////////////////////////////////////////////////
        //// Service specific exceptions.

        //// APPLICATION_FILE_SYSTEM
        /// <summary>
        /// The piccolo service exception code has not been mapped to anything else and is unhandled for AFS.
        /// </summary>
        ApplicationFileSystemUnhandledCase = 0x0100,

        /// <summary>
        /// Result for feature that is not yet supported for AFS.
        /// </summary>
        ApplicationFileSystemNotSupported = 0x0103,

        /// <summary>
        /// Set to indicate a parameter was out of range for AFS.
        /// </summary>
        ApplicationFileSystemOutOfRange = 0x0105,

        /// <summary>
        /// Set to indicate that the file handle for the log/diagnostic file is invalid.
        /// This is only applicable when ACCESS_MODE_LOG_DIAG has been set in the last
        /// OpenFile command.
        /// </summary>
        ApplicationFileSystemInvalidLogHandle = 0x0108,

        /// <summary>
        /// The specified file does not exist or cannot be found as we are not in programming mode. (To be alighned with V10R56 firmware).
        /// </summary>
        ApplicationFileSystemFileNotFound = 0x0109,

        //// BLE
        /// <summary>
        /// Result if a BLE reboot is required.
        /// </summary>
        BleRadioReboot = 0x0208,

        //// BUFFER
        /// <summary>
        /// Set to indicate that the start and end pointers are invalid for the buffer.
        /// </summary>
        BufferInvalidBufferPointers = 0x02C8,

        //// MULTIMODAL
        /// <summary>
        /// The piccolo service exception code has not been mapped to anything else and is unhandled for the Multimodal
        /// </summary>
        MultiModalUnhandledCase = 0x0D00,

        /// <summary>
        /// Multimodal internal error has occured.
        /// </summary>
        MultiModalInternalError = 0x0D02,

        //// NFMI
        /// <summary>
        /// The piccolo service exception code has not been mapped to anything else and is unhandled for NFMI.
        /// </summary>
        NfmiUnhandledCase = 0x0E40,

        /// <summary>
        /// This exception is returned if the device has detected a possible RF error.
        /// </summary>
        NfmiRadioError = 0x0E48,

        /// <summary>
        /// The piccolo service exception code has not been mapped to anything else and is unhandled for Non volatile memory.
        /// </summary>
        NonvolatileMemoryUnhandledCase = 0x0E80,

        /// <summary>
        /// This exception is returned if the device has timeout while attempting to complete a write to the Non volatile memory.
        /// </summary>
        NonvolatileMemoryWriteTimeout = 0x0E88,

        //// PARAMETER_ACCESS_MANAGER (PAM)
        ////
        /// <summary>
        /// Internal error in the Parameter Access Manager.
        /// </summary>
        ParameterAccessManagerInternalError = 0x1002,

        //// PICCOLO
        /// <summary>
        /// The piccolo service exception code has not been mapped to anything else and is unhandled for Piccolo.
        /// </summary>
        PiccoloUnhandledCase = 0x1010,

        /// <summary>
        /// Result for Piccolo feature that is not yet implemented.
        /// </summary>
        PiccoloNotImplemented = 0x1011,

        /// <summary>
        /// Piccolo internal error has occurred.
        /// </summary>
        PiccoloInternalError = 0x1012,

        /// <summary>
        /// Result for feature that is not yet supported Piccolo.
        /// </summary>
        PiccoloNotSupported = 0x1013,

        /// <summary>
        /// Result for connection not being in the programming mode when PMOD is 0.
        /// </summary>
        PiccoloConnectionNotInProgrammingMode = 0x1018,

        /// <summary>
        /// Result for when the device detects an unsupported command.
        /// </summary>
        PiccoloUnrecognizedCommand = 0x1019,

        /// <summary>
        /// Result when the device deems the reference to a parameter provided in the host command as being invalid.
        /// </summary>
        PiccoloInvalidParameterReference = 0x101A,

        /// <summary>
        /// Result when the host command length deemed to be mismatched by the command processor.
        /// </summary>
        PiccoloCommandLengthError = 0x101B,

        /// <summary>
        /// Generic response for a host command issue.
        /// </summary>
        PiccoloCommandError = 0x101C,

        //// PTI
        /// <summary>
        /// Programmer Transport Interace encountered no rx request buffer with pti error.
        /// </summary>
        ProgrammerTransportInterfaceNoRequestBufferWithPti = 0x1048,

        /// <summary>
        /// Programmer Transport Interace encountered invalid tx non SSI single byte request packet.
        /// </summary>
        ProgrammerTransportInterfaceNonSsiSingleByteRequestPacket = 0x1049,

        /// <summary>
        /// Programmer Transport Interace encountered further I2C ack packet error.
        /// </summary>
        ProgrammerTransportInterfaceUnsupportedI2cAckPacket = 0x104A,

        /// <summary>
        /// Programmer Transport Interace encountered normal rx while still transmitting error.
        /// </summary>
        ProgrammerTransportInterfaceNormalRxWithoutFinishingTx = 0x104B,

        //// RECEIVER
        /// <summary>
        /// The piccolo service exception code has not been mapped to anything else and is unhandled for Receiver.
        /// </summary>
        ReceiverUnhandledCase = 0x1200,

        //// SYSTEM
        /// <summary>
        /// The piccolo service exception code has not been mapped to anything else and is unhandled for System.
        /// </summary>
        SystemUnhandledCase = 0x1300,

        /// <summary>
        /// Internal error in the System functionality.
        /// </summary>
        SystemInternalError = 0x1302,

        /// <summary>
        /// System feature is not yet supported.
        /// </summary>
        SystemNotSupported = 0x1303,

        /// <summary>
        /// Unexpected system configuration detected.
        /// </summary>
        SystemUnexpectedConfiguration = 0x1308,
    }
}
