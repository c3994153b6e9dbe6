using System;
using System.Collections.Generic;
using System.Linq;
using HidDevices;

namespace PRINOZO.FCP.ProgrammerSDK.Speedport.Interop
{
    /// <summary>
    /// One SpeedPort programmer on USB, reached by its HID device path: requests go out as output
    /// reports and replies come back as input reports.
    /// </summary>
    public class USBProgrammer : IDisposable
    {
        /// <summary>
        /// The reply size assumed until the programmer has told its own.
        /// </summary>
        private const uint DefaultMaxRespMsgSize = 64;

        private readonly string _devicePath;
        private IHidDevice _device;
        private uint _maxRespMsgSize = DefaultMaxRespMsgSize;
        private uint _loginHandle;
        private string _serialNumber;

        public USBProgrammer(string devicePath)
        {
            _devicePath = devicePath;
        }

        /// <summary>
        /// The programmers plugged in now, not yet opened.
        /// </summary>
        public static List<USBProgrammer> GetDeviceList()
        {
            return HidDeviceList.GetDevicePaths().Select(path => new USBProgrammer(path)).ToList();
        }

        public string GetDevicePath() => _devicePath;

        public void OpenProgrammer()
        {
            _device = HidDeviceList.Open(_devicePath);
        }

        public void CloseProgrammer()
        {
            _device = null;
        }

        public void SendData(byte[] data, uint length)
        {
            var report = new byte[length];
            Array.Copy(data, report, length);
            OpenDevice().Write(report);
        }

        /// <summary>
        /// Copies the next reply into <paramref name="data"/>; 0 means the programmer sent nothing.
        /// </summary>
        public uint GetData(byte[] data, uint length)
        {
            var report = OpenDevice().Read();
            if (report == null)
            {
                return 0;
            }

            var count = Math.Min((uint)report.Length, length);
            Array.Copy(report, data, count);
            return count;
        }

        /// <summary>
        /// Discards replies nobody read.
        /// </summary>
        /// <returns><see langword="true"/> when there were any.</returns>
        public bool Flush()
        {
            var flushed = false;
            while (OpenDevice().Read() != null)
            {
                flushed = true;
            }

            return flushed;
        }

        public uint GetMaxRespMsgSize() => _maxRespMsgSize;

        public void SetMaxRespMsgSize(uint size) => _maxRespMsgSize = size;

        public uint GetLoginHandle() => _loginHandle;

        public void SetLoginHandle(uint loginHandle) => _loginHandle = loginHandle;

        public void SetSerialNumber(string serialNumber) => _serialNumber = serialNumber;

        public void Dispose()
        {
            CloseProgrammer();
        }

        private IHidDevice OpenDevice() => _device ?? throw new InvalidOperationException($"The programmer at {_devicePath} is not open.");
    }
}
