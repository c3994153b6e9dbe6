/*
 * Decodes one raw reply from the USB programmer into a command ID, a result code, a payload and a
 * status flag, and turns failing result codes into logged exceptions. The constructor reads the
 * reply layout given by CommandResponseIndex: byte 0 holds the command ID, byte 1 the result, and
 * every byte after that is the payload. It then looks the command ID up in the shared
 * CommandAndStatusHashtable.StatusByte table to find where a status byte sits in the raw reply.
 * The command classes get instances from CommandRequestInfo.PerformCommand and read Payload and
 * PayloadSize. CreateException and GetSideFromChannel are static helpers that need no instance.
 */
using System;
using System.Collections;
using PRINOZO.FCP.ProgrammerSDK.Speedport.Logging;
using PRINOZO.FCP.Programmers.Speedport.Exceptions;
using PRINOZO.Common.ComponentFramework.Data;

namespace PRINOZO.FCP.ProgrammerSDK.Speedport.Misc
{
    internal class CommandResponseInfo
    {
        #region    // Enumerations //

        /// <summary>
        /// Byte offsets into the raw reply. Payload is also the number of header bytes stripped
        /// off, so a 6-byte reply yields a 4-byte payload.
        /// </summary>
        internal enum CommandResponseIndex
        {
            CommandIDByte       = 0,
            ResultByte      = 1,
            Payload         = 2
        }

        #endregion // End of Enumerations

        #region // Class Fields //
        
        /// <summary>
        /// Holds a single reply byte widened to ushort, so a real reply gives 0 to 255. The
        /// constructor treats 0xFF as no valid ID and skips the status lookup for it.
        /// </summary>
        private ushort          m_CommandID;
        /// <summary>
        /// Result byte cast directly to CommandResult. USB_CMD_UNCLASSIFIED_FAILURE is set instead
        /// when numberOfBytes is 0, and it also suppresses the status lookup.
        /// </summary>
        private CommandResult   m_CommandResult;
        /// <summary>
        /// Starts empty so Payload and PayloadSize never return null, even when the reply has no
        /// bytes past the header.
        /// </summary>
        private byte[]          m_Payload = new byte[0];
        private Hashtable       m_CommandStatusHashtable = new Hashtable();
        /// <summary>
        /// Defaults to true, meaning status OK, and is lowered only when the status lookup runs and
        /// finds a nonzero byte.
        /// </summary>
        private bool            m_Status = true;

        #endregion // Class Fields
    
        #region // Constructors / Destructor //

        /// <summary>
        /// numberOfBytes is the count of valid bytes in responseData, which may be a larger receive
        /// buffer. Only that many bytes, minus the two header bytes, are copied into the payload.
        /// </summary>
        internal CommandResponseInfo(byte[] responseData, uint numberOfBytes)
        {
            if( numberOfBytes >= (uint)CommandResponseIndex.CommandIDByte )
                m_CommandID = responseData[(int)CommandResponseIndex.CommandIDByte];
            else
                m_CommandID = 0xFF;

            if( numberOfBytes >= (uint)CommandResponseIndex.ResultByte )
                m_CommandResult = (CommandResult) responseData[(int)CommandResponseIndex.ResultByte];
            else
                m_CommandResult = CommandResult.USB_CMD_UNCLASSIFIED_FAILURE;

            // The subtraction is unsigned, so the count is compared with the payload offset first;
            // a count below 2 leaves the payload empty.
            if( numberOfBytes >= (uint)CommandResponseIndex.Payload )
            {
                // Create our array with the size of the payload ONLY.
                m_Payload = new byte[numberOfBytes - (uint)CommandResponseIndex.Payload];
                // Only copy out the payload from the receive data.
                Array.Copy(responseData, (int)CommandResponseIndex.Payload, m_Payload, 0, numberOfBytes - (uint)CommandResponseIndex.Payload);
            }

            // Get the Hashtable for the statusByte information per command.
            m_CommandStatusHashtable = CommandAndStatusHashtable.StatusByte;

            // Finally we need to find out if the payload was a valid command
            if( m_CommandStatusHashtable.ContainsKey((int)m_CommandID) && 
                (m_CommandID != 0xFF) &&
                (m_CommandResult != CommandResult.USB_CMD_UNCLASSIFIED_FAILURE))
            {
                // If m_Status is a bit set to 1, then the status is KO, meaning m_Status is false.
                // So the code below inverts that evaluation.
                byte[] temp = BitConverter.GetBytes((int)m_CommandStatusHashtable[(int)m_CommandID]); 
                // The table value is converted to bytes and its first byte is used as an index
                // into the raw reply, not into the payload. ToBoolean is true for any nonzero
                // byte, so a zero there leaves StatusByte true. For example, a table value of 3
                // reads responseData[3], which is payload byte 1.
                m_Status = !(BitConverter.ToBoolean(responseData, (int)temp[0]));
            }
        }

        #endregion // End of Constructors / Destructor

        #region // Properties //

        public ushort CommandID
        {
            get {return m_CommandID;}
        }

        public CommandResult Result
        {
            get {return m_CommandResult;}
        }

        public int PayloadSize
        {
            get {return m_Payload.Length;}
        }

        public byte[] Payload
        {
            get {return m_Payload;}
        }

        /// <summary>
        /// True unless the per-command status byte was found and was nonzero. Commands absent from
        /// the status table always report true here.
        /// </summary>
        public bool StatusByte
        {
            get {return m_Status;}
        }

        #endregion // Properties

        #region // Methods //
        /// <summary>
        /// Builds the exception for a failing result code but does not throw it; the caller decides
        /// whether to throw. Each case logs the exception under the given class name with the
        /// method name ProcessResponse before returning it. Codes not listed fall to
        /// ProgrammerCommunicationException, which carries the numeric code both in its message and
        /// as a constructor argument. For example, channel 1 with USB_CMD_NACK yields an
        /// I2CNoAckException whose message starts with the string form of Side.Right followed by "
        /// - ".
        /// </summary>
        public static Exception CreateException(int cmdResult, string className, byte channel)
        {
            Exception exception;

            Side side = GetSideFromChannel(channel);

            switch( cmdResult )
            {

                case (int)CommandResult.USB_CMD_NACK:
                    exception = new I2CNoAckException(string.Concat((side).ToString(), " - ",
                        "I2C write received a NACK from hearing aid device."));
                    Logger.Instance.Log(className, "ProcessResponse", exception);
                    return exception;
            
                case (int)CommandResult.USB_CMD_BUS_ERROR:
                    exception = new I2CBusErrorException(string.Concat((side).ToString(), " - ",
                        "Contention on the bus from another bus master."));
                    Logger.Instance.Log(className, "ProcessResponse", exception);
                    return exception;

                case (int)CommandResult.USB_CMD_NOT_DONE:
                    exception = new I2CNotDoneException(string.Concat((side).ToString(), " - ",
                        "I2C byte-write never signaled as complete."));
                    Logger.Instance.Log(className, "ProcessResponse", exception);
                    return exception;

                case (int)CommandResult.USB_CMD_EXCEEDED_MAX_PAGE:
                    exception = new I2CPageErrorException(string.Concat((side).ToString(), " - ",
                        "I2C max page error."));
                    Logger.Instance.Log(className, "ProcessResponse", exception);
                    return exception;

                case (int)CommandResult.USB_CMD_WRITE_TIMEOUT:
                    exception = new I2CWriteTimeoutException(string.Concat((side).ToString(), " - ",
                        "The maximum time allowed for an I2C write was exceeded."));
                    Logger.Instance.Log(className, "ProcessResponse", exception);
                    return exception;

                case (int)CommandResult.USB_CMD_READ_TIMEOUT:
                    exception = new I2CReadTimeoutException(string.Concat((side).ToString(), " - ",
                        "The maximum time allowed for an I2C read was exceeded."));
                    Logger.Instance.Log(className, "ProcessResponse", exception);
                    return exception;

                case (int)CommandResult.USB_CMD_EEPROM_WRITE_TO_FAILED:
                    exception = new EEPROMWriteException(string.Concat((side).ToString(), " - ",
                        "Not all bytes successfully written to EEPROM."));
                    Logger.Instance.Log(className, "ProcessResponse", exception);
                    return exception;

                case (int)CommandResult.USB_CMD_EEPROM_READ_FROM_FAILED:
                    exception = new EEPROMReadException(string.Concat((side).ToString(), " - ",
                        "Not all bytes successfully read from EEPROM."));
                    Logger.Instance.Log(className, "ProcessResponse", exception);
                    return exception;

                case (int)CommandResult.USB_CMD_EEPROM_COMPARE_FAILED:
                    exception = new EEPROMCompareException(string.Concat((side).ToString(), " - ",
                        "Bytes read from EEPROM don't match what was written."));
                    Logger.Instance.Log(className, "ProcessResponse", exception);
                    return exception;

                case (int)CommandResult.USB_CMD_FIRMWARE_PRESERVE_FAILED:
                    exception = new FirmwareLoadPreserveException(string.Concat((side).ToString(), " - ",
                        "During the commit command, the backup of the current firmware load failed."));
                    Logger.Instance.Log(className, "ProcessResponse", exception);
                    return exception;

                case (int)CommandResult.USB_CMD_INVALID_PASSWORD:
                    exception = new InvalidPasswordException(string.Concat((side).ToString(), " - ",
                        "The password to set/clear the serial number is invalid."));
                    Logger.Instance.Log(className, "ProcessResponse", exception);
                    return exception;

                case (int)CommandResult.USB_CMD_NO_VALID_ROLLBACK:
                    exception = new NoValidRollbackException(string.Concat((side).ToString(), " - ",
                        "The maximum time allowed for an I2C read was exceeded."));
                    Logger.Instance.Log(className, "ProcessResponse", exception);
                    return exception;

                case (int)CommandResult.USB_CMD_INVALID_SLAVE_ADDRESS_48H:
                    exception = new I2CInvalidSlaveAddressException(string.Concat((side).ToString(), " - ",
                        "Slave address of 48h is not allowed on speed port."));
                    Logger.Instance.Log(className, "ProcessResponse", exception);
                    return exception;

                default:
                    exception = new ProgrammerCommunicationException(string.Concat((side).ToString(), " - ",
                        "Request failure result from programmer: ", cmdResult.ToString(System.Globalization.CultureInfo.InvariantCulture)), cmdResult);
                    Logger.Instance.Log(className, "ProcessResponse", exception);
                    return exception;
            }
        }

        /// <summary>
        /// Channel 0 maps to Left and 1 maps to Right. Every other byte value maps to Unknown
        /// rather than failing, so exception messages still get a side prefix.
        /// </summary>
        public static Side GetSideFromChannel(byte channel)
        {
            switch (channel)
            {
                case 0:
                    return Side.Left;
                case 1:
                    return Side.Right;
                default:
                    return Side.Unknown;
            }
        }

        #endregion // End Methods
    }
}
