// Stand-in for the NOAHlink I2C2 COM driver (HI_I2C2Lib), outside code that is not served here.
// It behaves as a NOAHlink channel with no hearing aid on it: the lines read low and every I2C
// transfer completes with a NACK, reported through UserEvent as the driver does. The program
// creates the driver by its COM class id, which only Windows can do; on this machine the NOAHlink
// wired controller therefore reports the driver as missing.
using System;

namespace HI_I2C2Lib
{
    /// <summary>
    /// Imitates a driver session where no device answers. Login stores handle 1 for the left side
    /// or 2 for the right. Each call that takes a handle throws a COMException unless it gets that
    /// stored, nonzero handle, so after Logout these calls fail until the next Login. SendData and
    /// ReceiveData ignore their data and raise UserEvent at once, with the caller's event id and 1
    /// as the result. The input lines read 0, GetInputBuffer gives null, EndMultiCmd gives one zero
    /// byte, and the other four events are never raised.
    /// </summary>
    public enum MPEG_Options { MPEG_None }

    public enum SIDE { LEFT, RIGHT }

    public enum VBATT { VBATT_1_35 }

    public enum IOState { Pin3LowLevel, Pin3HighLevel, Pin4LowLevel, Pin4HighLevel, Pin4DataInput }

    public enum LevelSelect { GND, PullUpDownResistor }

    public enum Pull { HighImpedance, PullUpVo500, PullDownGND20 }

    public enum PIN { PIN3, PIN4 }

    public enum CLOCK_TYPE { CLK_LH_TRANS }

    public enum CLOCK_TERMINATION { EVEN }

    public enum LEVEL { LOW_LEVEL, HIGH_LEVEL }

    public enum NOAHlinkEvents { SystemError }

    public enum PowerOffSource { ByIdleTimeElapsed, ByInsertedInCharger, ByPowerKeyPressed, BySystemPowerOffCalled }

    public delegate void UserEventHandler(byte senderTask, int param1, int param2, int param3, int param4);

    public delegate void BatteryStatusHandler(int batteryLow, int reminderMinutes, int showMessageBox, string message);

    public delegate void ChannelErrorHandler(int hr, string message);

    public delegate void PowerOffHandler(PowerOffSource powerOffSource);

    public delegate void SysErrorHandler(NOAHlinkEvents noahLinkEvent, int location, string message);

    public class I2C2
    {
        private const int I2CNack = 1;

        private byte _loginHandle;

        public event UserEventHandler UserEvent;

        public event BatteryStatusHandler BatteryStatus;

        public event ChannelErrorHandler ChannelError;

        public event PowerOffHandler PowerOff;

        public event SysErrorHandler SysError;

        public void Login(MPEG_Options options, int codeStart, int codeLength, SIDE side, int codeReuse, ref int startAddress, ref int entryPointOffset, ref byte logInHandle)
        {
            _loginHandle = (byte)(side == SIDE.LEFT ? 1 : 2);
            logInHandle = _loginHandle;
        }

        public void Logout(byte logInHandle)
        {
            CheckHandle(logInHandle);
            _loginHandle = 0;
        }

        public void SetTimeout(byte logInHandle, int milliseconds) => CheckHandle(logInHandle);

        public void BeginMultiCmd(byte commandId)
        {
        }

        public void EndMultiCmd(byte logInHandle, int execute, out Array result)
        {
            CheckHandle(logInHandle);
            result = Array.CreateInstance(typeof(byte), 1);
        }

        public void SetBattVoltage(byte logInHandle, VBATT voltage) => CheckHandle(logInHandle);

        public void EnableBattVoltage(byte logInHandle, int enable) => CheckHandle(logInHandle);

        public void SetOutputVoltage(byte logInHandle, byte voltage) => CheckHandle(logInHandle);

        public void SetIOSpecification(byte logInHandle, IOState state, LevelSelect level, Pull pull) => CheckHandle(logInHandle);

        public void SetClockSpecification(byte logInHandle, PIN pin, CLOCK_TYPE clockType, CLOCK_TERMINATION termination) => CheckHandle(logInHandle);

        public void SetOutputDataLines(byte logInHandle, PIN pin, LEVEL level) => CheckHandle(logInHandle);

        public void AllocateInputBuffer(byte logInHandle, int words) => CheckHandle(logInHandle);

        public void SetI2CTiming(byte logInHandle, byte ppTransmit, byte ptTransmit, int byteTimeoutTransmit, byte ppReceive, byte ptReceive, int byteTimeoutReceive, int initialTimeout) => CheckHandle(logInHandle);

        public void SetupI2C(byte logInHandle, int start, int count, byte deviceAddress) => CheckHandle(logInHandle);

        public void EnableIO(byte logInHandle, int enable) => CheckHandle(logInHandle);

        /// <summary>
        /// No hearing aid answers, so the line stays low.
        /// </summary>
        public void GetInputDataLines(byte logInHandle, out byte inValue, out byte value)
        {
            CheckHandle(logInHandle);
            inValue = 0;
            value = 0;
        }

        public void SendData(byte logInHandle, byte userEventId, int lengthInBits, ref Array data)
        {
            CheckHandle(logInHandle);
            UserEvent?.Invoke(0, userEventId, I2CNack, 0, 0);
        }

        public void ReceiveData(byte logInHandle, byte userEventId, int lengthInBits, int append)
        {
            CheckHandle(logInHandle);
            UserEvent?.Invoke(0, userEventId, I2CNack, 0, 0);
        }

        public void GetInputBuffer(byte logInHandle, out Array data)
        {
            CheckHandle(logInHandle);
            data = null;
        }

        public string GetErrorString(int errorCode) => "NOAHlink driver error " + errorCode;

        public void WriteToLog(string data)
        {
        }

        private void CheckHandle(byte logInHandle)
        {
            if (logInHandle == 0 || logInHandle != _loginHandle)
            {
                throw new System.Runtime.InteropServices.COMException("Not logged in to the NOAHlink driver.", unchecked((int)0x80004005));
            }
        }
    }
}
