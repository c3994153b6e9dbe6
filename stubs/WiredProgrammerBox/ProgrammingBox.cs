// Stand-in for the driver of the wired programming box (the HI-PRO interface), outside code that is
// not served here; the box itself is a device. It answers the calls the project's HiProApi makes.
// A box must be plugged in (Attached) before anything answers, and hearing aids are I2C devices
// put on its left or right channel. A channel with a device on it reads its data line high; a
// transfer to an address no device answers ends with the no-acknowledge status, 103.
using System;
using System.Collections.Generic;
using System.Text;

namespace WiredProgrammerBox
{
    /// <summary>
    /// A device on an I2C bus; it returns false or null where it does not acknowledge.
    /// </summary>
    public interface II2CDevice
    {
        bool Write(byte address, byte[] data);

        byte[] Read(byte address, int count);
    }

    public static class ProgrammingBox
    {
        public const byte NoAcknowledgeStatus = 103;
        private const int NotConnectedError = 100;
        private const int NotLoggedInError = 104;

        private static readonly object Lock = new object();
        private static readonly Dictionary<int, II2CDevice> Channels = new Dictionary<int, II2CDevice>();
        private static readonly byte[] Output = new byte[5600];
        private static readonly List<byte> Input = new List<byte>();
        private static bool _locked;
        private static int _owner;
        private static int _channel = 2;
        private static byte _deviceAddress;
        private static int _lastError;

        /// <summary>Whether a box is plugged in.</summary>
        public static bool Attached { get; set; }

        /// <summary>Whether the plugged-in box is the high-speed model.</summary>
        public static bool HighSpeed { get; set; }

        public static string SerialNumber { get; set; } = "000001";

        /// <summary>Puts a device on a channel (1 left, 2 right), or takes it off with null.</summary>
        public static void SetDevice(int channel, II2CDevice device)
        {
            lock (Lock)
            {
                Channels[channel] = device;
            }
        }

        public static bool LockComPort() => Call(() => _locked = true, needsLogin: false);

        public static bool UnLockComPort() => Call(() => _locked = false, needsLogin: false);

        public static bool Login(int ownerId) => Call(() => _owner = ownerId, needsLogin: false);

        public static bool Logout() => Call(() => _owner = 0, needsLogin: false);

        public static bool SetUsbSettings(bool useUsbDriver, bool save, bool test) => Call(null, needsLogin: false);

        public static bool GetUsbSettings(ref bool isUsb)
        {
            isUsb = true;
            return Call(null);
        }

        public static bool GetUserId(out string userId)
        {
            userId = "SSI001";
            return Call(null);
        }

        public static bool SetUserId(string userId) => Call(null);

        public static int GetLastError() => _lastError;

        public static bool GetErrorString(int error, StringBuilder text, int length)
        {
            text.Append(error == NoAcknowledgeStatus ? "No acknowledge" : error == NotConnectedError ? "No programming box" : "Not logged in");
            return true;
        }

        public static bool GetDeviceType(ref bool isHighSpeed)
        {
            isHighSpeed = HighSpeed;
            return Call(null);
        }

        public static bool GetSystemId(StringBuilder name, StringBuilder monitorVersion, StringBuilder version, StringBuilder serialNumber, StringBuilder dllVersion)
        {
            name.Append(HighSpeed ? "Programming box 2" : "Programming box");
            monitorVersion.Append("1.00");
            version.Append("1.00");
            serialNumber.Append(SerialNumber);
            dllVersion.Append("1.0.0.0");
            return Call(null);
        }

        public static bool GetComSettings(StringBuilder comSettings)
        {
            comSettings.Append("{USB,0}");
            return Call(null);
        }

        public static bool SelectChannel(int channel) => Call(() => _channel = channel);

        /// <summary>Sets up how the box drives its lines; the stand-in only needs to be logged in.</summary>
        public static bool Configure() => Call(null);

        public static bool SetDeviceAddress(byte shiftedAddress) => Call(() => _deviceAddress = (byte)(shiftedAddress >> 1));

        public static bool SetOutputData(int byteOffset, byte[] data) => Call(() => Array.Copy(data, 0, Output, byteOffset, data.Length));

        /// <summary>A device's pull-up holds data line 0 high.</summary>
        public static bool GetInputDataLines(out byte lines)
        {
            lock (Lock)
            {
                lines = (byte)(Device() != null ? 1 : 0);
            }

            return Call(null);
        }

        public static bool StartWrite(int byteOffset, int count, out byte status)
        {
            byte result = 0;
            var ok = Call(() =>
            {
                var data = new byte[count];
                Array.Copy(Output, byteOffset, data, 0, count);
                result = Device()?.Write(_deviceAddress, data) == true ? (byte)0 : NoAcknowledgeStatus;
            });
            status = result;
            return ok;
        }

        public static bool StartRead(int count, out byte status)
        {
            byte result = 0;
            var ok = Call(() =>
            {
                var data = Device()?.Read(_deviceAddress, count);
                Input.Clear();
                if (data != null)
                {
                    Input.AddRange(data);
                }

                result = data == null ? NoAcknowledgeStatus : (byte)0;
            });
            status = result;
            return ok;
        }

        public static bool GetInputData(byte[] target, int count)
        {
            return Call(() => Input.CopyTo(0, target, 0, Math.Min(count, Input.Count)));
        }

        private static II2CDevice Device() => Channels.TryGetValue(_channel, out var device) ? device : null;

        private static bool Call(Action action, bool needsLogin = true)
        {
            lock (Lock)
            {
                if (!Attached)
                {
                    _lastError = NotConnectedError;
                    return false;
                }

                if (needsLogin && (!_locked || _owner == 0))
                {
                    _lastError = NotLoggedInError;
                    return false;
                }

                action?.Invoke();
                return true;
            }
        }
    }
}
