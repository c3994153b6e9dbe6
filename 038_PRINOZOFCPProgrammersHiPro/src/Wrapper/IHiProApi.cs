/*
 * Lists the low-level HiPro calls that the wrapper states make. They cover COM port locking and
 * login, identity and error queries, interface and voltage setup, learning and running command
 * sequences, and bit-stream and IIC transfers. Every call except GetLastHiProError reports only
 * success or failure as a bool. The numeric error comes from GetLastHiProError, and
 * GetErrorStringEx turns such a code into text in a caller-supplied StringBuilder.
 */
using System;
using System.Text;

namespace PRINOZO.FCP.Programmers.HiPro.Wrapper
{
    internal interface IHiProApi
    {
        bool LockComPort();

        bool Login(int ownerID);

        bool Logout();

        bool UnLockComPort();

        bool SetUsbSettings(bool useUsbDriver, bool save, bool test);

        bool GetUsbSettings(ref bool isUsb);

        bool GetHiProUserId(out String userId);

        bool SetHiProUserId(String userId);

        bool GetErrorStringEx(int lastError, StringBuilder errorString, int stringLength);

        int GetLastHiProError();

        bool GetDeviceType(ref bool deviceType);

        bool GetSystemID(StringBuilder name, StringBuilder monitorVersion, StringBuilder version, StringBuilder serialNumber, StringBuilder dllVersion);

        bool GetComSettings(StringBuilder comSettings);

        bool SetSelectedHI(Common.ComponentFramework.Data.Side channel);

        bool SetHIInterfaceToDefault();

        bool SetEnableIO(bool enabled);

        bool SetEnable50mAbat(bool enabled);

        bool SetOutputVoltage(byte hiProOutputVoltageValue);

        bool SetDisableVbat(bool disable);

        bool SetInputThresholdVoltage(byte value);

        bool SetInputTimingComSpec(byte dataPin, bool startOnEdgeDown, bool endOnEdgeDown, ushort lowLevel, ushort highLevel, ushort dataBits, ushort timeOut);

        bool SetHighSpeedTimingSpec(ushort period, bool legacyTiming);

        bool SetTimeDelay(ushort delay);

        /// <summary>
        /// IicInitializedState runs the sequence numbered I2CInitSequenceId before every IIC read
        /// or write.
        /// </summary>
        bool ExecuteCommandSequence(byte number);

        bool LearnCommandSequence(byte number);

        bool EndCommandSequence();

        bool AllocateOutputBuffer(ushort bufferSize);

        /// <summary>
        /// The Bitstream is passed by reference, so its explicit layout is what the call sees.
        /// </summary>
        bool SetOutputBitStream(ref Bitstream bitStream);

        bool SetOutputDataLines(byte lineData);

        bool SetOutput3Specification(byte lowSpec, byte highSpec, byte upDownSpec);

        bool SetOutput4Specification(byte lowSpec, byte highSpec, byte upDownSpec);

        bool GetInputDataLines(out byte lineData);

        bool StartDataInput(ushort repCount);

        /// <summary>
        /// Takes the same 12-byte Bitstream layout, plus the number of bytes wanted.
        /// </summary>
        bool GetInputData(ref Bitstream bitstream, ushort length);

        bool SetIICComSpec(byte dataPin, byte speed, byte sendAck, byte devAddr);

        /// <summary>
        /// IicInitializedState treats a true return with a non-zero status as a failure. It
        /// requests at most 400 bytes per call.
        /// </summary>
        bool StartIICRead(ushort blockSize, out byte status);

        /// <summary>
        /// IicInitializedState passes 0 as clockStartBit and checks status the same way as for
        /// reads.
        /// </summary>
        bool StartIICWrite(ushort clockStartBit, ushort blockSize, out byte status);
    }
}
