using HI_I2C2Lib;
using NOAHlinkDRVLib;
using System;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;

namespace PRINOZO.FCP.Programmers.NoahLinkWired
{
    /// <summary>
    /// Class for communicating with NOAHlink-Wired controller
    /// </summary>
    [ExcludeFromCodeCoverage]
    public partial class NoahLinkI2C2Controller : INoahLinkI2C2Controller, INoahLinkEvents
    {
        #region enums

        private enum I2CBufferRead
        {
            DoNotAppend,
            Append,
        }

        private enum I2CByteTimeout
        {
            Disable = 0,
            Minimum = 10,
            Default = 2314814,
            Maximum = 0x00FFFFFF,
        }

        private enum I2CInitialTimeout
        {
            Disable = 0,
            Minimum = 10,
            Default = 4629630,
            Maximum = 0x00FFFFFF,
        }

        private enum I2CLastRead
        {
            ACK = 0,
            NACK = 1,
        }

        private enum I2CResponseWaitTime
        {
            OneSecond = 1000,
            ThreeSeconds = 3000,
            FiveSeconds = 5000,
            TenSeconds = 10000,
        }

        private enum I2CResult
        {
            I2C_ACK = 0,
            I2C_NACK = 1,
            I2C_TIMEOUT = 2,
            I2C_NO_EMPTY_BUFFER = 3,
            I2C_INPUT_OVERFLOW = 4,
            I2C_BUS_NOT_FREE = 5,
            I2C_INVALID = 6,
        }

        #pragma warning disable 1591
        private enum I2CStart
        {
            Bits,
            Bytes,
        }

        private enum I2CUserEventID
        {
            NoResponseUserEventID = 0,
            /// <summary>
            /// The two sides use distinct IDs so that completions can be routed to the matching
            /// controller.
            /// </summary>
            LeftSideUserEventID = 254,
            RightSideUserEventID = 255,
        }

        private enum MultiCommandIDs
        {
            I2CInitializationConfig = 1,
            ElectricalDetectConfig = 2,
            I2CCommunicationConfig = 3,
        }

        private enum NOAHlinkBoolean
        {
            FALSE,
            TRUE = 0x01,
        }

        private enum NOAHlinkInterfaceSpeed
        {
            /// <summary>
            /// Pp is 1 at every speed. Only Pt changes between SLOW, NORMAL and HIGH.
            /// </summary>
            SLOW_TRANSMIT_Pp = 0x01,
            SLOW_TRANSMIT_Pt = 0x13,

            NORMAL_TRANSMIT_Pp = 0x01,
            NORMAL_TRANSMIT_Pt = 0x07,

            HIGH_TRANSMIT_Pp = 0x01,
            HIGH_TRANSMIT_Pt = 0x04,
        }

        private enum NOAHlinkLoginHandle
        {
            Invalid = 0,
        }

        private enum NOAHlinkTimeout
        {
            ShortestTimeout = 3000,     //3000 msec
            Default = 5000,     //5000 msec
        }

        private enum OutputVoltage
        {
            ElectricalDetect = 0x04,
            Default = 0x6A,
        }
        #pragma warning restore 1591
        #endregion

        #region Fields

        private bool _isPoweredOff;

        /// <summary>
        /// Definition of the I2C2 Object
        /// </summary>
        private HI_I2C2Lib.I2C2 m_I2C2Handle;

        private byte m_LoginHandle;

        /// <summary>
        /// Signal for response from NOAHlink
        /// </summary>
        private AutoResetEvent _responseSignaledEvent;

        /// <summary>
        /// Holds the I2C Operation Result
        /// </summary>
        /// <remarks>
        /// This value is used in conjunction with _responseSignaledEvent
        /// that signals the result of an I2C operation.
        /// </remarks>
        private int m_I2COperationResult;

        /// <summary>
        /// Holds the HIMSA Result
        /// </summary>
        private int m_HIMSAResult = 0;

        /// <summary>
        /// Holds the Side
        /// </summary>
        private int m_Side;

        private int m_currentI2cAddress = 0x80;

        private string m_KernelVersion;

        private int m_FPGAVersion;

        private int m_BootloaderVersion;

        private string m_SerialNo;

        private string m_FriendlyName;
        #endregion

        #region Constructor

        /// <summary>
        /// Default Constructor.  
        /// </summary>
        /// <remarks>
        /// Instantiates the driver or throws an exception
        /// </remarks>
        public NoahLinkI2C2Controller()
        {
            try
            {
                // The driver is created by CLSID, so construction fails unless the COM server is
                // registered.
                I2C2Handle = (I2C2)Activator.CreateInstance(Marshal.GetTypeFromCLSID(new Guid("6B7A8712-ABC9-4935-9FFD-85B8F16C0E06")));
                LoginHandle = (byte)NOAHlinkLoginHandle.Invalid;

                // Clear some properties.
                KernelVersion = null;
                // This starts the result as INVALID so that no earlier operation is reported as an
                // ACK.
                I2COperationResult = (int)I2CResult.I2C_INVALID;
                HIMSAResult = 0;
            }
            catch (Exception ex)
            {
                var error = LogAnyHimsaError(ex, "NOAHLink driver failure");
                throw new ProgrammerException(
                    "Communication with the HIMSA NOAHLink driver failed." + error, ex);
            }
        }

        #endregion

        #region Methods

        /// <summary>
        /// Logs into the NOAHlink HIMSA DRV object and initializes the wired communication interface
        /// </summary>
        /// <returns>Returns true if the procedure succeeds, false if the procedure fails.</returns>
        /// <param name="side">Indicates which side to connect to the NOAHlink</param>
        /// <param name="noahLinkEvents">
        /// Indicates whether the NoahLinkI2C2Controller:WirelessEventHandler events 
        /// should be subscribed to for this object instance.
        /// </param>
        /// <param name="codeReuse">A UINT32 indicating how the NOAHLink should set up the FIFO used when transferring MPEG blocks</param>
        /// <param name="startAddress">On return contains a UINT32 that indicates where the Safer Micro is currently executing.</param>
        /// <param name="entryPointOffset">On return, contains a UINT32 that indicates where the Safer Micro is currently executing</param>
        /// <param name="logInHandle">On return, contains a BYTE that identifies the current login session between the driver and HIMSA dongle.</param>
        public bool LogIn(
            NoahlinkWiredI2cSide side,
            bool noahLinkEvents,
            bool codeReuse,
            ref int startAddress,
            ref int entryPointOffset,
            ref byte logInHandle)
        {
            try
            {
                // A second call while already logged in does nothing and returns true. The ref
                // outputs and the Side are left unchanged, even if a different side was requested.
                if (!LoggedIn())
                {
                    // The wait handle is created only on login. ClearResponseAvailable and
                    // WaitForResponse on a controller that never logged in would hit null, but
                    // those paths check LoggedIn first.
                    _responseSignaledEvent = new AutoResetEvent(false);
                    
                    var halSide = side == NoahlinkWiredI2cSide.Left ? SIDE.LEFT : SIDE.RIGHT;
                    I2C2Handle.Login(MPEG_Options.MPEG_None, 0, 0, halSide, (codeReuse != false) ? 1 : 0, ref startAddress, ref entryPointOffset, ref logInHandle);
                    // A handle of 0 means not logged in, so LoggedIn depends on the driver
                    // returning a non-zero handle here.
                    LoginHandle = logInHandle;

                    WriteToLog("  ZENROVIO: Login - Handle -> "
                               + logInHandle.ToString(CultureInfo.InvariantCulture));
                    // The driver's command timeout is set to 3000 ms before any other query is
                    // made on the new session.
                    SetNOAHlinkTimeout((int)NOAHlinkTimeout.ShortestTimeout);
                    GetNOAHlinkInfo();

                    // Check that kernel version is compatible with this driver.
                    if (!IsKernelVersionValid())
                    {
                        WriteToLog("  ZENROVIO: Kernel Invalid - Version -> " + KernelVersion);
                        LogOut();
                        throw new ProgrammerException(
                            string.Format(
                            CultureInfo.InvariantCulture,
                            "Invalid HIMSA software installed. Kernel Version: {0}, Required version: 1.4",
                            KernelVersion));
                    }

                    // The device's event log is copied into the HIMSA log; it is not cleared here.
                    // A failure aborts the login after the session is already open.
                    ClearHIMSAEventLog();
                    SubscribeForUserEvents();

                    if (noahLinkEvents)
                    {
                        WriteToLog("  ZENROVIO: Subscribe for NOAHlink Events");
                        SubscribeForNOAHLinkEvents();
                    }

                    // Side is assigned last, so any user events that arrive during login setup are
                    // matched against the default Side value.
                    Side = (int)side;
                }
            }
            catch (Exception ex)
            {
                if (ex is ProgrammerException)
                {
                    throw;
                }
                var error = LogAnyHimsaError(ex, "Login Failure");
                throw new ProgrammerException(
                    "NoahLinkI2C2Controller:Login error." + error, ex);
            }
            return true;
        }

        /// <summary>
        /// Initializes the programmer's I2C interface.
        /// </summary>
        /// <param name="i2CAddress">I2C device address.</param>
        /// <param name="i2CSpeed">I2C speed.</param>
        /// <param name="i2CMaxSize">Max size to send in single I2C operation.  Used for NOAHLink buffer sizing.</param>
        /// <returns>Returns true if the procedure succeeds, false if not</returns>
        public bool InitializeI2C(
            int i2CAddress,
            NoahLinkControllerI2CInterfaceSpeed i2CSpeed,
            uint i2CMaxSize)
        {
            try
            {
                byte PpTransmit = 0;
                byte PtTransmit = 0;
                byte PpReceive = 0;
                byte PtReceive = 0;

                if (LoggedIn())
                {
                    WriteToLog("  ZENROVIO: Subscribe for NOAHlink Events");
                    System.Array inVar = Array.CreateInstance(typeof(byte), 1);
                    
                    // Begin the multi-step setup chain.
                    I2C2Handle.BeginMultiCmd((byte)MultiCommandIDs.I2CInitializationConfig);
                    
                    // Initialization
                    I2C2Handle.SetBattVoltage(LoginHandle,VBATT.VBATT_1_35);
                    I2C2Handle.EnableBattVoltage(LoginHandle, 1);

                    I2C2Handle.SetOutputVoltage(LoginHandle, (byte)OutputVoltage.Default);

                    // set up pin 3 for clock communication
                    I2C2Handle.SetIOSpecification(LoginHandle, IOState.Pin3LowLevel, LevelSelect.GND, Pull.HighImpedance);
                    I2C2Handle.SetIOSpecification(LoginHandle, IOState.Pin3HighLevel, LevelSelect.PullUpDownResistor, Pull.PullUpVo500);
                    I2C2Handle.SetClockSpecification(LoginHandle, PIN.PIN3, CLOCK_TYPE.CLK_LH_TRANS, CLOCK_TERMINATION.EVEN);

                    I2C2Handle.SetOutputDataLines(LoginHandle, PIN.PIN3, LEVEL.HIGH_LEVEL);


                    // set up pin 4 for serial data communication
                    I2C2Handle.SetIOSpecification(LoginHandle, IOState.Pin4LowLevel, LevelSelect.GND, Pull.HighImpedance);
                    I2C2Handle.SetIOSpecification(LoginHandle, IOState.Pin4HighLevel, LevelSelect.PullUpDownResistor, Pull.PullUpVo500);
                    I2C2Handle.SetIOSpecification(LoginHandle, IOState.Pin4DataInput, LevelSelect.PullUpDownResistor, Pull.HighImpedance);
                    I2C2Handle.SetOutputDataLines(LoginHandle, PIN.PIN4, LEVEL.HIGH_LEVEL);


                    // The buffer size is given in words, so i2CMaxSize bytes is rounded up via
                    // NOAHlinkNumberOfWords. For example, 100 bytes gives 34 words.
                    I2C2Handle.AllocateInputBuffer(
                        LoginHandle, 
                        NOAHlinkNumberOfWords((int) i2CMaxSize));

                    // Translate NoahLink controller interface speed to specific parameters for NOAHLink library
                    TranslateI2CSpeed(i2CSpeed, ref PpTransmit, ref PtTransmit,
                        ref PpReceive, ref PtReceive);
                    I2C2Handle.SetI2CTiming(
                        LoginHandle,
                        PpTransmit,
                        PtTransmit,
                        (int)I2CByteTimeout.Default,
                        PpReceive,
                        PtReceive,
                        (int)I2CByteTimeout.Default,
                        (int)I2CInitialTimeout.Default);

                    // The device address is truncated to a byte here. The cache is only updated
                    // after the driver call succeeds, so a failed setup is retried on the next
                    // SetI2CAddress.
                    I2C2Handle.SetupI2C(LoginHandle, (int)I2CStart.Bits, 1, (byte)i2CAddress);
                    m_currentI2cAddress = i2CAddress;

                    I2C2Handle.EnableIO(LoginHandle, 1);

                    // This triggers all messages.
                    I2C2Handle.EndMultiCmd(LoginHandle, 1, out inVar);

                    WriteToLog("  ZENROVIO: I2C Configuration Successful.");
                }
                else
                {
                    throw new ProgrammerException("Programmer is not open.");
                }

            }
            catch (Exception ex)
            {
                if (ex is ProgrammerException)
                {
                    throw;
                }
                var error = LogAnyHimsaError(ex, "I2C Configuration Failure");
                throw new ProgrammerException(
                    "NoahLinkI2C2Controller:Initialize_I2C error." + error, ex);
            }
            return true;
        }

        /// <summary>
        /// Writes the specified number of bytes to the Wired interface
        /// </summary>
        public bool Write(int sourceOffset, int length, byte[] data)
        {
            // Cap is (512 MiB >> 1) - 1 = 268435455 bytes; the bit count below is length * 8, so
            // 268435455 * 8 = 2147483640 still fits in an int, while 268435456 * 8 would overflow
            // to a negative value.
            const int maximumAllowedLength = (512 * 1024 * 1024 >> 1) - 1;
            if ((length < 0) || 
                (length > maximumAllowedLength))
            {
                throw new ArgumentOutOfRangeException(
                    "length",
                    string.Format(CultureInfo.InvariantCulture,
                        "length must be between 0 and {0}",
                        maximumAllowedLength));
            }

            try
            {
                if (LoggedIn())
                {
                    //length in bits due to A5
                    int lengthInBits = (length * 8);

                    // NOAHlink API workaround:
                    // NOAHlink has a bug in that it keeps the same array pointer for every 
                    // SendData call, and when the data is copied by the UNPACK 
                    // instruction it takes the pointer of the array
                    // Instead of the data.
                    // Work around is to pass a copy of the source array
                    // so that every send command has a new pointer.
                    //
                    Array sendArray = new byte[length];
                    // The copy gives every SendData call a fresh array. It throws
                    // ArgumentException if sourceOffset + length runs past the end of data, and
                    // that is then wrapped as a ProgrammerException by the catch below.
                    Array.Copy(data, 
                        sourceOffset,
                        sendArray, 
                        0, 
                        length);
                    
                    // The event must be reset before the command is issued. If it were reset
                    // afterwards, a completion that arrives quickly would be wiped out and the
                    // wait would run for the full five seconds.
                    ClearResponseAvailable();
                    I2C2Handle.SendData(
                        LoginHandle,
                        GetUserEventID(),
                        lengthInBits, 
                        ref sendArray);
                    
                    if (WaitForResponse())
                    {
                        // Response was received.  
                        if (I2COperationResult == (int)I2CResult.I2C_ACK)
                        {
                            WriteToLog("  ZENROVIO: I2C SendData Result -> " +
                                TranslateI2CError(I2COperationResult));
                        }
                        else
                        {
                            var result = TranslateI2CError(I2COperationResult);
                            WriteToLog("  ZENROVIO: I2C SendData Communication Failure - Error -> " +
                                result);
                            string msg;
                            switch (I2COperationResult)
                            {
                                case (int) I2CResult.I2C_NACK:
                                    msg = string.Format (
                                        CultureInfo.InvariantCulture,
                                        "No Acknowledgment. Side: {0}. ProtocolError: {1}", 
                                        Side, 
                                        result);
                                    break;
                                case (int) I2CResult.I2C_TIMEOUT:
                                    msg = string.Format (
                                        CultureInfo.InvariantCulture,
                                        "Timeout. ProtocolError: {0}", 
                                        result);
                                    break;
                                case (int) I2CResult.I2C_BUS_NOT_FREE:
                                    msg = string.Format (
                                        CultureInfo.InvariantCulture,
                                        "Bus Not Free. ProtocolError: {0}", 
                                        result);
                                    break;
                                
                                default:
                                    msg = string.Format (
                                        CultureInfo.InvariantCulture,
                                        "Unknown Error. ProtocolError: {0}", result);
                                    break;
                            }   // switch (I2COperationResult)
                            
                            throw new ProgrammerException(
                                "NoahLinkI2C2Controller:Write error: " + msg);
                        }   // I2COperationResult != I2C_ACK
                    }
                    else
                    {
                        // Response has timed out.
                        WriteToLog("  ZENROVIO: I2C SendData Communication Timeout.");
                        throw new ProgrammerException(
                            "NOAHlink Timeout Error: No response received from the NOAHlink within the timeout period.");
                    }
                }
                else
                {
                    throw new ProgrammerException("Programmer is not open.");
                }
            }
            catch (Exception ex)
            {
                if (ex is ProgrammerException)
                {
                    throw;
                }
                var error = LogAnyHimsaError(ex, "Write Failure");
                throw new ProgrammerException(
                    "NoahLinkI2C2Controller:Write error." + error, ex);
            }
            return true;
        }

        /// <summary>
        /// Enables or disables battery voltage output.
        /// </summary>
        /// <param name="enable">True to enable battery voltage.  False to disable battery voltage.</param>
        public void EnableBatteryVoltage(bool enable)
        {
            this.I2C2Handle.EnableBattVoltage(LoginHandle, ((enable)) ? 1 : 0);
        }

        /// <summary>
        /// Sets the output voltage of the I2C interface
        /// </summary>
        /// <param name="milliVolts">Milivoltage.</param>
        public void SetOutputVoltage(int milliVolts)
        {
            // Value of internal divider is approx232 ...
            byte vin = (byte)Math.Min(232d, Math.Max(0d, (milliVolts / 12.9)));
            this.I2C2Handle.SetOutputVoltage(LoginHandle, vin);
        }
        
        /// <summary>
        /// Reads the specified number of bytes (reads is limited to 512MB/2 minus 1 byte)
        /// </summary>
        public bool Read(int destOffset, int length, byte[] data)
        {
            // Same cap as Write: 268435455 bytes keeps length * 8 at or below int.MaxValue, so the
            // bit count passed to ReceiveData never wraps negative.
            const int maximumAllowedLength = (512 * 1024 * 1024 >> 1) - 1;
            if ((length < 0) ||
                (length > maximumAllowedLength))
            {
                throw new ArgumentOutOfRangeException(
                    "length", 
                    string.Format(CultureInfo.InvariantCulture,
                        "length must be between 0 and {0}", 
                        maximumAllowedLength));
            }

            try
            {
                // Once a power-off event has been seen, reads and attach checks refuse to run.
                // Nothing in this class clears the flag, so a new controller is needed. Write does
                // not check the flag.
                if (_isPoweredOff)
                {
                    throw new ProgrammerException(
                        "NoahLinkI2C2Controller:_isPoweredOff error.");
                }

                if (LoggedIn())
                {
                    //length in bits due to A5
                    int lengthInBits = (length * 8);

                    // Reset before issuing ReceiveData so a stale signal from an earlier operation
                    // cannot be taken as this read's completion.
                    ClearResponseAvailable();
                    I2C2Handle.ReceiveData(
                        LoginHandle,
                        GetUserEventID(),
                        lengthInBits, 
                        (int)I2CBufferRead.DoNotAppend);
                    
                    if (WaitForResponse())
                    {
                        // Response was received.
                        if (I2COperationResult == (int)I2CResult.I2C_ACK)
                        {
                            Array indata;
                            m_I2C2Handle.GetInputBuffer(
                                LoginHandle, out indata);
                            if (indata != null)
                            {
                                // The correctly formatted data starts after the
                                // three byte header.
                                Array.Copy(
                                    indata, 
                                    3,
                                    data,
                                    destOffset,
                                    length);
                            }
                            WriteToLog("  ZENROVIO: I2C ReceiveData Result -> " +
                                TranslateI2CError(I2COperationResult));
                        }
                        else
                        {
                            var result = TranslateI2CError(I2COperationResult);
                            WriteToLog("  ZENROVIO: I2C ReceiveData Communication Failure - Error -> " +
                                result);
                            string msg;
                            switch (I2COperationResult)
                            {
                                case (int) I2CResult.I2C_NACK:
                                    msg = string.Format(
                                        CultureInfo.InvariantCulture,
                                        "No Acknowledgment. Side: {0}. ProtocolError: {1}", 
                                        Side, 
                                        result);
                                    break;
                                case (int) I2CResult.I2C_TIMEOUT:
                                    msg = string.Format (
                                        CultureInfo.InvariantCulture,
                                        "Timeout. ProtocolError: {0}",
                                        result); 
                                    break;
                                case (int) I2CResult.I2C_BUS_NOT_FREE:
                                    msg = string.Format (
                                        CultureInfo.InvariantCulture,
                                        "Bus Not Free. ProtocolError: {0}", 
                                        result);
                                    break;

                                default:
                                    msg = string.Format (
                                        CultureInfo.InvariantCulture,
                                        "Unknown Error. ProtocolError: {0}", result);
                                    break;
                            }   // switch (I2COperationResult)
                            
                            throw new ProgrammerException(
                                "NoahLinkI2C2Controller:Read error: " + msg);
                        }   // I2COperationResult != I2C_ACK                            
                    }
                    else
                    {
                        // Response has timed out.
                        WriteToLog("  ZENROVIO: I2C ReceiveData Communication Timeout.");
                        throw new ProgrammerException(
                            "NOAHlink Timeout Error. No response received from the NOAHlink within the timeout period.");
                    }
                }
                else
                {
                    throw new ProgrammerException("Programmer is not open.");
                }
            }
            catch (Exception ex)
            {
                if (ex is ProgrammerException)
                {
                    throw;
                }
                var error = LogAnyHimsaError(ex, "Read Failure");
                throw new ProgrammerException(
                    "NoahLinkI2C2Controller:Read error." + error, ex);
            }
            return true;
        }


        /// <summary>
        /// Sets the I2C address of the device used by the NOAHLink driver
        /// </summary>
        public void SetI2CAddress(int deviceAddress)
        {
            // Repeating the current address does nothing, even when not logged in. The cache
            // starts at 0x80, so a first request for 0x80 never reaches the driver.
            if (deviceAddress == m_currentI2cAddress)
            { 
                return;
            }

            try
            {
                if (LoggedIn())
                {
                    I2C2Handle.SetupI2C(LoginHandle, (int)I2CStart.Bits, 1,
                            (byte)deviceAddress);
                    m_currentI2cAddress = deviceAddress;
                }
                else
                {
                    throw new ProgrammerException("Programmer is not open.");
                }
            }
            catch (Exception ex)
            {
                if (ex is ProgrammerException)
                {
                    throw;
                }
                var error = LogAnyHimsaError(ex, "Set I2C Address Failure");
                throw new ProgrammerException(
                    "NoahLinkI2C2Controller:SetI2CAddress error." + error, ex);
            }
        }


        /// <summary>
        /// Detects if a device is attached to the side connected to the programmers I2C interface.
        /// </summary>
        public bool IsDeviceAttached()
        {
            try
            {
                bool isDetected = false;

                if(_isPoweredOff)
                {
                    throw new ProgrammerException(
                        "NoahLinkI2C2Controller:_isPoweredOff error.");
                }

                if (LoggedIn())
                {
                    byte InValue;
                    byte value;

                    WriteToLog("  ZENROVIO: IsDeviceAttached on side -> " + Side);
                    System.Array inVar = Array.CreateInstance(typeof(byte), 1);

                    // Begin the multi-step electrical detect command.
                    I2C2Handle.BeginMultiCmd((byte)MultiCommandIDs.ElectricalDetectConfig);
                    I2C2Handle.SetIOSpecification(LoginHandle, IOState.Pin4HighLevel, LevelSelect.PullUpDownResistor, Pull.HighImpedance);
                    I2C2Handle.SetOutputDataLines(LoginHandle, PIN.PIN4, LEVEL.LOW_LEVEL);
                    I2C2Handle.SetIOSpecification(LoginHandle, IOState.Pin4DataInput, LevelSelect.PullUpDownResistor, Pull.PullDownGND20);
                    I2C2Handle.SetOutputVoltage(LoginHandle, (byte)OutputVoltage.ElectricalDetect);
                    I2C2Handle.EndMultiCmd(LoginHandle, (byte)NOAHlinkBoolean.TRUE, out inVar);

                    // Get the input Data lines of Pin 4 of the connector
                    // 
                    I2C2Handle.GetInputDataLines(LoginHandle, out InValue, out value);

                    // This is for the timing
                    I2C2Handle.GetInputDataLines(LoginHandle, out InValue, out value);

                    // Complete the multi-step electrical detection command.
                    I2C2Handle.BeginMultiCmd((byte)MultiCommandIDs.I2CCommunicationConfig);
                    I2C2Handle.SetOutputVoltage(LoginHandle, (byte)OutputVoltage.Default);
                    I2C2Handle.SetIOSpecification(LoginHandle, IOState.Pin4HighLevel, LevelSelect.PullUpDownResistor, Pull.PullUpVo500);
                    I2C2Handle.SetOutputDataLines(LoginHandle, PIN.PIN4, LEVEL.HIGH_LEVEL);
                    I2C2Handle.SetIOSpecification(LoginHandle, IOState.Pin4DataInput, LevelSelect.PullUpDownResistor, Pull.HighImpedance);
                    I2C2Handle.EndMultiCmd(LoginHandle, (byte)NOAHlinkBoolean.TRUE, out inVar);

                    // A device counts as attached only when the pin reads exactly 1.
                    if (value == (int)NOAHlinkBoolean.TRUE)
                    {
                        isDetected = true;
                    }
                }
                else
                {
                    throw new ProgrammerException(
                        "Programmer is not open.");
                }

                return isDetected;
            }
            catch (Exception ex)
            {
                if (ex is ProgrammerException)
                {
                    throw;
                }
                var error = LogAnyHimsaError(ex, "IsDeviceAttached Failure");
                throw new ProgrammerException(
                    "NoahLinkI2C2Controller:IsDeviceAttached error." + error, ex);
            }
        }

        /// <summary>
        /// Pings NOAHlink instrument 
        /// </summary>
        public bool PingNoahLink()
        {
            WriteToLog("  ZENROVIO: PingNoahLink Enter.");

            bool success = false;
            try
            {
                if (LoggedIn())
                {
                    // EnableIO is used as a cheap round-trip to the device. When not logged in,
                    // the method returns false without throwing.
                    I2C2Handle.EnableIO(LoginHandle, 1);
                    success = true;
                }
                WriteToLog("  ZENROVIO: PingNoahLink Exit.");
            }
            catch(Exception ex)
            {
                LogAnyHimsaError(ex, "PingNoahLink Failure");

                WriteToLog("  ZENROVIO: PingNoahLink Exit - VIA EXCEPTION.");

                throw new ProgrammerException("NoahLinkI2C2Controller:Cannot ping programmer error.", ex);
            }

            return success;
        }

        /// <summary>
        /// Calculates the number of words that will hold the given number of bytes
        /// </summary>
        /// <param name="numberOfBytes">Number of bytes</param>
        public static int NOAHlinkNumberOfWords(int numberOfBytes)
        {
            // This is a ceiling division by 3, which means each word holds 3 bytes. For example, 7
            // bytes gives 2 + 1 = 3 words, and 0 gives 0. A negative count rounds toward zero, so
            // -4 gives -1.
            int numberOfWords = numberOfBytes / 3;
            if ((numberOfBytes % 3) != 0)
                numberOfWords++;
            return numberOfWords;
        }

        /// <summary>
        /// Returns the I2C Operation Result as a string
        /// </summary>
        /// <returns>I2C Operation Result</returns>
        public string GetI2CResult()
        {
            return TranslateI2CError(I2COperationResult);
        }

        /// <summary>
        /// Returns the HIMSA Result as a string
        /// </summary>
        /// <remarks>This value is valid for the following
        /// unmanaged methods:
        /// IDvBxNoah2::HwLink
        /// IDvBxNoah2::BeginMultiCmd
        /// IDvBxNoah2::EndMultiCmd
        /// IDvBxNoah2::OpenInputFile
        /// IDvBxNoah2::ProgrammeInputFile
        /// IDvBxNoah2::CheckInputFile
        /// IDvBxNoah2::SendData
        /// IDvBxNoah2::GetInputDataLines
        /// IDvBxNoah2::ReceiveData
        /// IDvBxNoah2::PowerSwitchedOff
        /// This list is not exhaustive, please verify in the IDvBxNoah2 
        /// .dll (and it's related .tlb)
        /// </remarks>
        /// <returns>HIMSA Result as a string</returns>
        public string GetHIMSAResultString()
        {
            return I2C2Handle.GetErrorString(HIMSAResult);
        }

        /// <summary>
        /// Returns the HIMSA Result number.
        /// </summary>
        /// <remarks>This value is valid for the following
        /// unmanaged methods:
        /// IDvBxNoah2::HwLink
        /// IDvBxNoah2::BeginMultiCmd
        /// IDvBxNoah2::EndMultiCmd
        /// IDvBxNoah2::OpenInputFile
        /// IDvBxNoah2::ProgrammeInputFile
        /// IDvBxNoah2::CheckInputFile
        /// IDvBxNoah2::SendData
        /// IDvBxNoah2::GetInputDataLines
        /// IDvBxNoah2::ReceiveData
        /// IDvBxNoah2::PowerSwitchedOff
        /// This list is not exhaustive, please verify in the IDvBxNoah2 
        /// .dll (and it's related .tlb)
        /// </remarks>
        /// <returns>HIMSA Result</returns>
        public int GetHIMSAResult()
        {
            return HIMSAResult;
        }
        
        /// <summary>
        /// Writes a message to the HIMSA Log file
        /// </summary>
        public void WriteToLog(string data)
        {
            // Logging is skipped when the driver object failed to be created.
            if (I2C2Handle != null)
            {
                I2C2Handle.WriteToLog(data);
            }
        }
        #endregion

        #region private Methods
        
        /// <summary>
        /// Clears the NOAHlink event log.
        /// </summary>
        private void ClearHIMSAEventLog()
        {
            try
            {
                var HIMSAHandle =(NOAHlink)Activator.CreateInstance(
                    Marshal.GetTypeFromCLSID(new Guid(
                        "B68D3EA1-BC81-11D4-9D21-00D0B76688DD")));
                string data = HIMSAHandle.EventLog;
                WriteToLog("  ZENROVIO: ClearHIMSAEventLog ** NOAHlink Event Log");
                WriteToLog(data);
            }
            catch (Exception ex)
            {
                var error = LogAnyHimsaError(ex, "Clear HIMSA Event Log Failure");
                throw new ProgrammerException(
                    "NoahLinkI2C2Controller:ClearHIMSAEventLog error." + error, ex);
            }
        }

        /// <summary>
        /// Retrieves information from the NOAHlink
        /// </summary>
        private void GetNOAHlinkInfo()
        {
            // A separate NOAHlink COM object is used here. GetSystemInfo is keyed by the current
            // login handle, so this must run after Login.
            try
            {
                var HIMSAHandle = (NOAHlink)Activator.CreateInstance(
                    Marshal.GetTypeFromCLSID(new Guid(
                        "B68D3EA1-BC81-11D4-9D21-00D0B76688DD")));

                string kernelVersion;
                string hardwareVersion;
                string serialNumber;
                string friendlyName;
                ConnectStatusEnum connectStatus;

                HIMSAHandle.GetSystemInfo(
                    LoginHandle, out kernelVersion, out hardwareVersion,
                    out serialNumber, out friendlyName, out connectStatus);

                KernelVersion = kernelVersion;
                SerialNumber = serialNumber;
                FriendlyName = friendlyName;

                // Locals are needed because a property cannot be passed as an out argument.
                int fpgaVersion;    // do not use out parameters with properties
                int bootloaderVersion;
                string driverVersion;
                int ftStatus;
                HIMSAHandle.GetHardwareInfo(out fpgaVersion,
                    out bootloaderVersion, out driverVersion, out ftStatus);

                FPGAVersion = fpgaVersion;
                BootloaderVersion = bootloaderVersion;

            }
            catch (Exception ex)
            {
                var error = LogAnyHimsaError(ex, "Get NOAHlink Information Failure");
                throw new ProgrammerException(
                    "NoahLinkI2C2Controller:GetNOAHlinkInfo error." + error, ex);
            }
        }


        /// <summary>
        /// Translate NoahLink controller interface speed to specific parameters for NOAHLink library
        /// </summary>
        /// <param name="I2CSpeed">I2C speed.</param>
        /// <param name="PpTransmit">On return, Pp Transmit speed</param>
        /// <param name="PtTransmit">On return, Pt Transmit speed</param>
        /// <param name="PpReceive">On return, Pp Receive speed</param>
        /// <param name="PtReceive">On return, Pt Receive speed</param>
        private static void TranslateI2CSpeed(
            NoahLinkControllerI2CInterfaceSpeed I2CSpeed,
            ref byte PpTransmit, ref byte PtTransmit,
            ref byte PpReceive, ref byte PtReceive)
        {
            // Receive uses the same Pp/Pt pair as transmit. Any unrecognized speed falls back to
            // the SLOW timing.
            switch (I2CSpeed)
            {
                case NoahLinkControllerI2CInterfaceSpeed.SLOW:
                    PpTransmit = (byte)NOAHlinkInterfaceSpeed.SLOW_TRANSMIT_Pp;
                    PtTransmit = (byte)NOAHlinkInterfaceSpeed.SLOW_TRANSMIT_Pt;
                    PpReceive = (byte)NOAHlinkInterfaceSpeed.SLOW_TRANSMIT_Pp;
                    PtReceive = (byte)NOAHlinkInterfaceSpeed.SLOW_TRANSMIT_Pt;
                    break;

                case NoahLinkControllerI2CInterfaceSpeed.NORMAL:
                    PpTransmit = (byte)NOAHlinkInterfaceSpeed.NORMAL_TRANSMIT_Pp;
                    PtTransmit = (byte)NOAHlinkInterfaceSpeed.NORMAL_TRANSMIT_Pt;
                    PpReceive = (byte)NOAHlinkInterfaceSpeed.NORMAL_TRANSMIT_Pp;
                    PtReceive = (byte)NOAHlinkInterfaceSpeed.NORMAL_TRANSMIT_Pt;
                    break;

                case NoahLinkControllerI2CInterfaceSpeed.HIGH:
                    PpTransmit = (byte)NOAHlinkInterfaceSpeed.HIGH_TRANSMIT_Pp;
                    PtTransmit = (byte)NOAHlinkInterfaceSpeed.HIGH_TRANSMIT_Pt;
                    PpReceive = (byte)NOAHlinkInterfaceSpeed.HIGH_TRANSMIT_Pp;
                    PtReceive = (byte)NOAHlinkInterfaceSpeed.HIGH_TRANSMIT_Pt;
                    break;

                default:
                    PpTransmit = (byte)NOAHlinkInterfaceSpeed.SLOW_TRANSMIT_Pp;
                    PtTransmit = (byte)NOAHlinkInterfaceSpeed.SLOW_TRANSMIT_Pt;
                    PpReceive = (byte)NOAHlinkInterfaceSpeed.SLOW_TRANSMIT_Pp;
                    PtReceive = (byte)NOAHlinkInterfaceSpeed.SLOW_TRANSMIT_Pt;
                    break;
            }
        }


        /// <summary>
        /// Translate NOAHLink I2C error code into a string
        /// </summary>
        /// <param name="I2CError">NOAHLink I2C error code.</param>
        /// <returns>Returns an I2C error string</returns>
        private static string TranslateI2CError(int I2CError)
        {
            string error;

            switch (I2CError)
            {
                case (int)I2CResult.I2C_ACK:
                    error = "Transmission/Reception succeeded.";
                    break;

                case (int)I2CResult.I2C_BUS_NOT_FREE:
                    error = "I2C bus was not ready (SCL or SDA was kept low by the slave) when the transmission started.";
                    break;

                case (int)I2CResult.I2C_INPUT_OVERFLOW:
                    error = "Input buffer overflow.";
                    break;

                case (int)I2CResult.I2C_NACK:
                    error = "NACK was observed on the I2C bus (At least one ACK bit was high).";
                    break;

                case (int)I2CResult.I2C_NO_EMPTY_BUFFER:
                    error = "The input buffer is full.";
                    break;

                case (int)I2CResult.I2C_TIMEOUT:
                    error = "A timeout has occurred.";
                    break;

                default:
                    error = "Invalid I2C Error Code.";
                    break;
            }
            return error;
        }

        /// <summary>
        /// Returns the unique user id for the specified side
        /// </summary>
        /// <returns>unique user id for the specified side</returns>
        private byte GetUserEventID()
        {
            byte userEventId;
            if (Side == (int)NoahlinkWiredI2cSide.Left)
            {
                userEventId = (byte)I2CUserEventID.LeftSideUserEventID;
            }
            else if (Side == (int)NoahlinkWiredI2cSide.Right)
            {
                userEventId = (byte)I2CUserEventID.RightSideUserEventID;
            }
            else
            {
                // When Side is neither Left nor Right, ID 0 is used, and UserEvent still matches a
                // param1 of 0. Side is only set at the end of LogIn, so an operation started
                // before that sends ID 0.
                userEventId = (byte)I2CUserEventID.NoResponseUserEventID;
            }
            return userEventId;
        }

        /// <summary>
        /// Checks if the kernel version is valid.
        /// </summary>
        /// <returns>Returns true if the kernel version is valid, false if it's not.</returns>
        private bool IsKernelVersionValid()
        {
            bool retVal;
            if (KernelVersion != null)
            {
                // Kernels 1.1, 1.2 and 1.3 are rejected. The check only looks at characters 0 and
                // 2, so "1.4", "2.0" and "1.10" all pass, and an empty or one-character string
                // throws IndexOutOfRangeException.
                if ((KernelVersion[0] == '1') &&
                    ((KernelVersion[2] == '1') || (KernelVersion[2] == '2') || (KernelVersion[2] == '3')))
                {
                    retVal = false;
                }
                else
                {
                    retVal = true;
                }
            }
            else
            {
                retVal = false;
            }
            return retVal;
        }


        /// <summary>
        /// Determines if the login to the NOAHlink was successful.
        /// </summary>
        /// <returns>True if the login was successful, false if the login was not successful.</returns>
        private bool LoggedIn()
        {
            bool retVal;
            if (LoginHandle == (byte)NOAHlinkLoginHandle.Invalid)
            {
                retVal = false;
            }
            else
            {
                retVal = true;
            }
            return retVal;
        }

        /// <summary>
        /// Resets the response available event.
        /// </summary>
        private void ClearResponseAvailable()
        {
            _responseSignaledEvent.Reset();
        }

        /// <summary>
        /// Sets the response available event.
        /// </summary>
        private void SetResponseAvailable()
        {
            _responseSignaledEvent.Set();
        }

        /// <summary>
        /// Waits for a response for the duration defined by the NOAHlink.
        /// </summary>
        /// <returns>True if the NOAHlink responded within the specified time.</returns>
        private bool WaitForResponse()
        {
            // Wait for a signal from the Wireless object that a response is available.
            if (_responseSignaledEvent.WaitOne(
                (int)I2CResponseWaitTime.FiveSeconds, false))
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        private void UserEvent(byte senderTask, int param1, int param2,
            int param3, int param4)
        {
            // Is this for our side?
            if (GetUserEventID() == param1)
            {
                // The result must be stored before the event is set. The waiting thread reads
                // I2COperationResult as soon as WaitOne returns.
                I2COperationResult = param2;
                SetResponseAvailable();
            }
        }

        private void BatteryStatus(int batteryLow, int reminderMinutes,
            int showMessageBox, string message)
        {
            if (batteryLow == (int)NOAHlinkBoolean.TRUE)
            {
                var e = new BatteryLowEventArgs(message);
                BatteryLowEvent?.Invoke(this, e);
            }
        }

        private void ChannelError(int hr, string message)
        {
            var e = new NoahLinkChannelErrorEventArgs(message);
            ChannelErrorEvent?.Invoke(this, e);
        }

        private void PowerOff(PowerOffSource powerOffSource)
        {
            PowerOffReason powerOffReason;
            switch (powerOffSource)
            {
                case PowerOffSource.ByIdleTimeElapsed:
                    powerOffReason = PowerOffReason.IdleTimeElapsed;
                    break;

                case PowerOffSource.ByInsertedInCharger:
                    powerOffReason = PowerOffReason.InsertedInCharger;
                    break;

                case PowerOffSource.ByPowerKeyPressed:
                    powerOffReason = PowerOffReason.PowerKeyPressed;
                    break;

                case PowerOffSource.BySystemPowerOffCalled:
                    powerOffReason = PowerOffReason.SystemPowerOffCalled;
                    break;

                default:
                    powerOffReason = PowerOffReason.Invalid;
                    break;
            }
            // The flag is set before subscribers run, so any handler that calls back into Read
            // sees the powered-off state.
            _isPoweredOff = true;
            var e = new NoahLinkPowerOffEventArgs(powerOffReason);
            PowerOffEvent?.Invoke(this, e);
        }

        private void SysError(HI_I2C2Lib.NOAHlinkEvents noahLinkEvent, int location, string Message)
        {
            // location can be Host, (0) = NOAHlink took the error; or
            // location can be DVB-X (1) = Device (DVBXChannel or Host?) took the error;
            var e = new NoahLinkSystemErrorEventArgs(Message);
            SystemErrorEvent?.Invoke(this, e);
        }

        #endregion

        #region Events
        /// <summary>
        /// Event for NoahLink battery low messages
        /// </summary>
        public event BatteryLowEventHandler BatteryLowEvent;

        /// <summary>
        /// Event for NoahLink NOAHlink channel errors messages
        /// </summary>
        public event NoahLinkChannelErrorEventHandler ChannelErrorEvent;

        /// <summary>
        /// Event for NoahLink power off messages
        /// </summary>
        public event PowerOffEventHandler PowerOffEvent;

        /// <summary>
        /// Event for NoahLink system error messages
        /// </summary>
        public event SystemErrorEventHandler SystemErrorEvent;
        #endregion

        #region Properties
        
        private HI_I2C2Lib.I2C2 I2C2Handle
        {
            get { return m_I2C2Handle; }
            set { m_I2C2Handle = value; }
        }

        private byte LoginHandle
        {
            get { return m_LoginHandle; }
            set { m_LoginHandle = value; }
        }

        private int I2COperationResult
        {
            get { return m_I2COperationResult; }
            set { m_I2COperationResult = value; }
        }

        private int HIMSAResult
        {
            get { return m_HIMSAResult; }
            set { m_HIMSAResult = value; }
        }

        private int Side
        {
            get { return m_Side; }
            set { m_Side = value; }
        }

        public string KernelVersion
        {
            get { return m_KernelVersion; }
            set { m_KernelVersion = value; }
        }

        public int FPGAVersion
        {
            get { return m_FPGAVersion; }
            set { m_FPGAVersion = value; }
        }

        public int BootloaderVersion
        {
            get { return m_BootloaderVersion; }
            set { m_BootloaderVersion = value; }
        }

        public string SerialNumber
        {
            get { return m_SerialNo; }
            set { m_SerialNo = value; }
        }

        public string FriendlyName
        {
            get { return m_FriendlyName; }
            set { m_FriendlyName = value; }
        }

#endregion
        #region Exceptions

        /// <summary>
        /// Common method for logging HIMSA COM exceptions.
        /// </summary>
        /// <remarks>
        /// This method does not throw, caller must throw after logging.
        /// This way it is up to the caller on what type of exception
        /// to flesh out.
        /// </remarks>
        /// <param name="ex">exception raised from the HIMSA COM.</param>
        /// <param name="message">The original exception message text.</param>
        /// <returns>The decoded error string.  Could be wrapped into a new exception.</returns>
        private string LogAnyHimsaError(Exception ex, string message)
        {
            string returnString = string.Empty;

            // Only COM/external exceptions are decoded and logged, and only those update
            // HIMSAResult. Other exceptions return an empty string and are not logged.
            var externalEx = ex as ExternalException;

            if (externalEx != null)
            {
                returnString = " HIMSAError: ";
                if (I2C2Handle != null)
                {
                    returnString += I2C2Handle.GetErrorString(
                        externalEx.ErrorCode);
                }
                else
                {
                    returnString += "I2CHandle = null";
                }

                // HIMSAResult keeps the last driver error code until the next external exception
                // overwrites it.
                HIMSAResult = externalEx.ErrorCode;

                // Log any errors returned from the NOAHlink driver.
                WriteToLog(string.Format(
                    CultureInfo.InvariantCulture,
                    "  ZENROVIO: {0} - Error -> {1}",
                    message,
                    returnString));
            }
            return returnString;
        }
        #endregion
    }
}
