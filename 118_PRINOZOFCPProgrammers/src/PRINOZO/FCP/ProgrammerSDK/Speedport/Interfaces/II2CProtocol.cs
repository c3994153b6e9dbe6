using System;
using PRINOZO.FCP.ProgrammerSDK.Speedport.Enums;

namespace PRINOZO.FCP.ProgrammerSDK.Speedport.Interfaces
{
    /// <summary>
    /// I2C and power control for a Speedport; every call needs a handle returned by Login.
    /// </summary>
    public interface II2CProtocol
    {
        /// <summary>
        /// Sets the voltage and current parameters for power output from the Speedport.
        ///
        /// Note: The voltage accuracy of the Speedport's DAC is 10 mV so any voltage parameter entered
        /// that is not a multiple of 10 mV will be truncated by the Speedport's DAC.
        /// This is a small amount so it should not affect anything.
        /// </summary>
        /// <param name="loginHandle"></param>
        /// <param name="voltage">Voltage in mV. 0 - 5,500 mV</param>
        /// <exception cref="ArgumentException">Raised when the voltage parameter is out of range.</exception>
        /// <exception cref="Speedport.Exceptions.SpeedPortProgrammerSDKException">Raised when the Speedport I2C write operation fails.  The most likely cause would be the login handle is not valid.</exception>
        void SetVoltage(uint loginHandle, ushort voltage);

        /// <summary>
        /// Sets and reads a signed voltage calibration offset; the setter needs a password.
        /// </summary>
        void SetVoltageCalOffset(uint loginHandle, ushort password, sbyte voltageCalOffset);
        /// <summary>
        /// Returns the stored offset as a signed byte, so it can be negative.
        /// </summary>
        sbyte GetVoltageCalOffset(uint loginHandle);

        /// <summary>
        /// Sets the max current to be drawn.
        /// </summary>
        /// <param name="loginHandle"></param>
        /// <param name="current">Current in mA. 0 - 500 mA</param>
        /// <exception cref="ArgumentException">Raised when the current parameter is out of range.</exception>
        /// <exception cref="Speedport.Exceptions.SpeedPortProgrammerSDKException">Raised when the Speedport I2C write operation fails.  The most likely cause would be the login handle is not valid.</exception>
        void SetCurrent(uint loginHandle, ushort current);

        /// <summary>
        /// Sets the pullup resistance.
        /// 
        /// Note: The 750 ohm setting is optimal for enabling BTE's to transfer at 1 MHz
        /// so is is recommended that the #defines for the high speed BTE programmer be used.
        /// </summary>
        /// <param name="loginHandle"></param>
        /// <param name="resistance">
        /// The set of values that can be used in this method are #defined so
        /// that more readable code can be written.
        /// 
        /// Note: The 10k ohm setting will disable the pullups.
        ///
        /// Legal values:
        ///     PULLUP_NONE,
        ///     PULLUP_20_K,
        ///     PULLUP_15_K,
        ///     PULLUP_10_K,
        ///     PULLUP_5_K,
        ///     PULLUP_5K8,
        ///     PULLUP_2K7,
        ///     PULLUP_750,
        ///     PULLUP_OVERLOAD  --  Speedport uses this value to determine a short
        ///                      --  when it measures the pullup resistance.
        ///                      --  A Speedport will never return this value when
        ///                      --  this method returns. Instead, this method will
        ///                      --  throw a Speedport::Exceptions::SpeedPortProgrammerSDKException
        ///                      --  exception.
        /// </param>
        /// <exception cref="ArgumentException">Raised when the resistance parameter is out of range.</exception>
        /// <exception cref="Speedport.Exceptions.SpeedPortProgrammerSDKException">Raised when the Speedport I2C write operation fails.  The most likely cause would be the login handle is not valid.</exception>
        void SetPullups(uint loginHandle, ushort resistance);

        /// <summary>
        /// Sets the Speedport I2C interface's clockrate and the amount of time to wait
        /// until it determines that a clock or an ack signal has timed out.
        /// </summary>
        /// <param name="loginHandle">The client application's Speedport login handle.</param>
        /// <param name="clockRate">
        /// A Speedport uses this value to generate two signals that relate to the I2C's clockrate.
        ///     One is a signal used to generate a clockrate in the Speedport's I2C hardware peripheral.
        ///     Another is a value that is used in the firmware to calculate the on and off times for the HIGH
        ///     and LOW states of the I2C clock line.
        ///
        /// The #defined values listed below can be used as legal values. The actual clockrate
        /// is approximate since peripheral clock rates are approximated based on the Speedport
        /// hardware clock rate.
        ///     Legal values:
        ///         clockRateNoExec
        ///         clockRateNotSet
        ///         clockRate100kHz
        ///         clockRate200kHz
        ///         clockRate300kHz
        ///         clockRate400kHz
        ///         clockRate500kHz
        ///         clockRate600kHz
        ///         clockRate700kHz
        ///         clockRate800kHz
        ///         clockRate900kHz
        ///         clockRate1000kHz
        ///         clockRate1100kHz
        ///         clockRate1200kHz
        ///
        ///
        /// clockRate100kHz should be used when the BTE device just powered up or just finished
        /// commit mode. Then use a different clockrate like clockRate800kHz when you need to
        /// transfer the large data requests and want to run your programming session more quickly.
        /// After you finish sending that data switch your clockrate back to clockRate100kHz
        /// since that is the clockrate that the device will be in when it talks on the wireless protocol
        /// to discover the parent device.
        /// </param>
        /// <param name="writeTimeout">
        /// The amount of time the Speedport's I2C peripheral interface will wait until determining
        /// that it has not received an ack for a write transaction.
        ///
        /// A typical value for a BTE device is 0x08.
        ///
        /// Legal Range: 0-255  (0x00 - 0xFF)
        ///
        /// If a write ack does not come back in writeTimeout ms then the Speedport will return an
        /// error code.
        /// </param>
        /// <param name="readTimeout">
        /// The amount of time the Speedport's I2C peripheral interface will wait until determining
        /// that it has not received an ack for a read transaction.
        ///
        /// A typical value for a BTE device is 0x02.
        ///
        /// Legal Range: 0-255  (0x00 - 0xFF)
        ///
        /// If a read ack does not come back in readTimeout ms then the Speedport will return an
        /// error code.
        ///
        /// In this case the writeTimeout is used for a send message and readTimeout is used
        /// for the acks that come back for two uses:
        ///     1. To process a layer 2 acknowledge packet
        ///     2. when writing a register (no data reply)
        /// </param>
        /// <exception cref="ArgumentException">Raised when the clockRate parameter is out of range.</exception>
        /// <exception cref="Speedport.Exceptions.SpeedPortProgrammerSDKException">Raised when the Speedport I2C write operation fails.  The most likely cause would be the login handle is not valid.</exception>
        void I2CSetup(uint loginHandle, byte clockRate, byte writeTimeout, byte readTimeout);

        /// <summary>
        /// Sends an I2C write transaction out on the Zenrovio Serial I2C (SSI) or S2I or STI interface that
        /// the Speedport is connected to.
        /// </summary>
        /// <param name="loginHandle"></param>
        /// <param name="channel">
        /// #define of (SSI_CHANNEL | S2I_CHANNEL) when SSI or S2I device on the right/default side.
        /// #define of (SSI_C_CHANNEL | S2I_C_CHANNEL) when SSI or S2I device on the left/C side.
        /// #define of STI_2801_CHANNEL when communicating with a STI device which is not an S2I.
        /// #define of STI_C_CHANNEL when communicating with a STI created device which is not an S2I.
        /// </param>
        /// <param name="slaveAddress">The target device I2C address.</param>
        /// <param name="ackFlag">Use ACK_FLAG when a device ack is desired.  The ack signal indicates write transaction success.</param>
        /// <param name="data">
        /// Array of 8 bit data values that the Speedport will transfer to the target device.
        /// </param>
        /// <exception cref="ArgumentException">Raised when the channel parameter is out of range.</exception>
        /// <exception cref="Speedport.Exceptions.SpeedPortProgrammerSDKException">Raised when the Speedport I2C write operation fails.  The most likely cause would be the login handle is not valid.</exception>
        /// <returns>Returns Ack or Nack</returns>
        bool I2CWrite(uint loginHandle, byte channel, byte slaveAddress, bool ackFlag, byte[] data);

        /// <summary>
        /// Reads a value from a device.
        /// </summary>
        /// <param name="loginHandle"></param>
        /// <param name="channel">
        /// #define of (SSI_CHANNEL | S2I_CHANNEL) when SSI or S2I device on the right/default side.
        /// #define of (SSI_C_CHANNEL | S2I_C_CHANNEL) when SSI or S2I device on the left/C side.
        /// #define of STI_2801_CHANNEL when communicating with a STI device which is not an S2I.
        /// #define of STI_C_CHANNEL when communicating with a STI created device which is not an S2I.
        /// </param>
        /// <param name="slaveAddress">The target device I2C address.</param>
        /// <param name="ackFlag">Use ACK_FLAG when a device ack is desired.  The ack signal indicates write transaction success.</param>
        /// <param name="respTimeout">
        /// When the Speedport is trying to read a reply back from a device this value
        /// specifies how long it will wait for that data to be sent back before sending
        /// an error message and moving on the next task to execute.
        /// </param>
        /// <param name="numberOfBytesToRead">
        /// A Speedport can read a maximum of I2C_MAXIMUM_TRANSFER_SIZE_IN_BYTES.
        /// All other values are illegal.
        /// </param>
        /// <exception cref="ArgumentException">Raised when the channel parameter is out of range or the numberOfBytesToRead parameter is out of range.</exception>
        /// <exception cref="Speedport.Exceptions.SpeedPortProgrammerSDKException">Raised when the Speedport I2C write operation fails.  The most likely cause would be the login handle is not valid.</exception>
        /// <returns>Returns requested data</returns>
        byte[] I2CRead(uint loginHandle, byte channel, byte slaveAddress, bool ackFlag, ushort respTimeout, ushort numberOfBytesToRead);

        /// <summary>
        /// Reads the "GPIO" lines of a speedport in "push-pull" and input mode to reflect the state of the voltage present on the line.
        /// </summary>
        /// <param name="loginHandle"></param>
        /// <param name="channelRight">The right side "Channel/Side" to read when using a Dual Programmer = 0; when using a Single Programmer = don't care </param>
        /// <param name="channelLeft">The left side "Channel/Side" to read when using a Dual Programmer = 1; when using a Single Programmer = don't care </param>
        /// <returns>An array of 4 bytes reflecting the state of the lines.
        /// Each case is present following the V-Block interface spec
        ///
        /// Index: 0 - Boot Data    (HEX)
        ///        1 - Boot Clock   (HEX)
        ///        2 - Phone Data   (HEX)
        ///        3 - Phone Clock  (HEX)
        ///
        /// Value: 0x00 - 0.0 V to 0.8 V
        ///        0x01 - 1.2 V to 2.2 V
        ///        0x02 - 1.2 V to 2.2 V
        ///        0x03 - 2.6 V to 3.6 V
        /// </returns>
        byte[] ReadI2CLineStates(uint loginHandle, byte channelRight, byte channelLeft);
    }
}
