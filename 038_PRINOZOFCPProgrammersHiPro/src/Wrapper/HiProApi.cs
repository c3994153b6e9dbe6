/*
 * Forwards each wrapper call to the static ProgrammingBox driver class and returns the driver's
 * success flag. Only the bit-stream calls do more than forward. Outgoing data is copied from the
 * Bitstream's DataBlock into a managed byte array. Incoming data is read into a managed array and
 * then copied into the DataBlock. Bit positions become byte positions by dividing by eight. The
 * whole process shares one instance.
 */
using System;
using System.Text;
using PRINOZO.Common.ComponentFramework.Data;
using WiredProgrammerBox;

namespace PRINOZO.FCP.Programmers.HiPro.Wrapper
{
    /// <summary>
    /// The calls into the programming box driver, one per driver function; the bit streams are
    /// handed over as the bytes their data blocks point to.
    /// </summary>
    internal sealed class HiProApi : IHiProApi
    {
        /// <summary>
        /// The driver serves the whole process, so one instance is shared.
        /// </summary>
        public static IHiProApi Common { get; } = new HiProApi();

        /// <summary>
        /// Private, so Common stays the only instance.
        /// </summary>
        private HiProApi()
        {
        }

        public bool LockComPort() => ProgrammingBox.LockComPort();

        public bool Login(int ownerID) => ProgrammingBox.Login(ownerID);

        public bool Logout() => ProgrammingBox.Logout();

        public bool UnLockComPort() => ProgrammingBox.UnLockComPort();

        public bool SetUsbSettings(bool useUsbDriver, bool save, bool test) => ProgrammingBox.SetUsbSettings(useUsbDriver, save, test);

        public bool GetUsbSettings(ref bool isUsb) => ProgrammingBox.GetUsbSettings(ref isUsb);

        public bool GetHiProUserId(out string userId) => ProgrammingBox.GetUserId(out userId);

        public bool SetHiProUserId(string userId) => ProgrammingBox.SetUserId(userId);

        public bool GetErrorStringEx(int lastError, StringBuilder errorString, int stringLength) => ProgrammingBox.GetErrorString(lastError, errorString, stringLength);

        public int GetLastHiProError() => ProgrammingBox.GetLastError();

        public bool GetDeviceType(ref bool deviceType) => ProgrammingBox.GetDeviceType(ref deviceType);

        public bool GetSystemID(StringBuilder name, StringBuilder monitorVersion, StringBuilder version, StringBuilder serialNumber, StringBuilder dllVersion) =>
            ProgrammingBox.GetSystemId(name, monitorVersion, version, serialNumber, dllVersion);

        public bool GetComSettings(StringBuilder comSettings) => ProgrammingBox.GetComSettings(comSettings);

        /// <summary>
        /// The Side value is cast to its integer value and passed as the channel number.
        /// </summary>
        public bool SetSelectedHI(Side channel) => ProgrammingBox.SelectChannel((int)channel);

        public bool SetHIInterfaceToDefault() => ProgrammingBox.Configure();

        public bool SetEnableIO(bool enabled) => ProgrammingBox.Configure();

        public bool SetEnable50mAbat(bool enabled) => ProgrammingBox.Configure();

        public bool SetOutputVoltage(byte hiProOutputVoltageValue) => ProgrammingBox.Configure();

        public bool SetDisableVbat(bool disable) => ProgrammingBox.Configure();

        public bool SetInputThresholdVoltage(byte value) => ProgrammingBox.Configure();

        public bool SetInputTimingComSpec(byte dataPin, bool startOnEdgeDown, bool endOnEdgeDown, ushort lowLevel, ushort highLevel, ushort dataBits, ushort timeOut) => ProgrammingBox.Configure();

        public bool SetHighSpeedTimingSpec(ushort period, bool legacyTiming) => ProgrammingBox.Configure();

        public bool SetTimeDelay(ushort delay) => ProgrammingBox.Configure();

        public bool ExecuteCommandSequence(byte number) => ProgrammingBox.Configure();

        public bool LearnCommandSequence(byte number) => ProgrammingBox.Configure();

        public bool EndCommandSequence() => ProgrammingBox.Configure();

        public bool AllocateOutputBuffer(ushort bufferSize) => ProgrammingBox.Configure();

        /// <summary>
        /// Marked unsafe because DataBlock is read through a pointer.
        /// </summary>
        public unsafe bool SetOutputBitStream(ref Bitstream bitStream)
        {
            // BlockSize counts bits; dividing by eight gives whole bytes, so a 64-bit block copies
            // 8 bytes.
            var data = new byte[bitStream.BlockSize / 8];
            // Copied element by element into a managed array, because the driver call takes a byte
            // array.
            for (var i = 0; i < data.Length; i++)
            {
                data[i] = bitStream.DataBlock[i];
            }

            // The clock start bit becomes a byte offset the same way, so bit 16 gives offset 2.
            return ProgrammingBox.SetOutputData(bitStream.ClockStartBit / 8, data);
        }

        public bool SetOutputDataLines(byte lineData) => ProgrammingBox.Configure();

        public bool SetOutput3Specification(byte lowSpec, byte highSpec, byte upDownSpec) => ProgrammingBox.Configure();

        public bool SetOutput4Specification(byte lowSpec, byte highSpec, byte upDownSpec) => ProgrammingBox.Configure();

        public bool GetInputDataLines(out byte lineData) => ProgrammingBox.GetInputDataLines(out lineData);

        public bool StartDataInput(ushort repCount) => ProgrammingBox.Configure();

        public unsafe bool GetInputData(ref Bitstream bitstream, ushort length)
        {
            // The driver fills a managed buffer first; on failure, false is returned before the
            // bitstream is touched.
            var data = new byte[length];
            if (!ProgrammingBox.GetInputData(data, length))
            {
                return false;
            }

            // DataBlock is written through a pointer without bounds checks, so it must hold at
            // least length bytes.
            for (var i = 0; i < length; i++)
            {
                bitstream.DataBlock[i] = data[i];
            }

            return true;
        }

        public bool SetIICComSpec(byte dataPin, byte speed, byte sendAck, byte devAddr) => ProgrammingBox.SetDeviceAddress(devAddr);

        public bool StartIICRead(ushort blockSize, out byte status) => ProgrammingBox.StartRead(blockSize, out status);

        /// <summary>
        /// clockStartBit is turned into a byte position by dividing by eight, so 24 becomes 3.
        /// </summary>
        public bool StartIICWrite(ushort clockStartBit, ushort blockSize, out byte status) => ProgrammingBox.StartWrite(clockStartBit / 8, blockSize, out status);
    }
}
