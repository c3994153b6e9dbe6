// Stand-in for the NOAHlink system driver (NOAHlinkDRVLib, with its channel interface in
// DGA_BT_DRVLib), outside code that is not served here. It answers as a driver that knows the
// channels it was given: a plain driver knows none, so no NOAHlink programmer is found.
using System.Collections;
using System.Collections.Generic;

namespace NOAHlinkDRVLib
{
    public enum ConnectStatusEnum
    {
        csUnavailable,
        csAvailable,
        csConnected,
        csBusy
    }

    public interface INOAHlink : IEnumerable
    {
        string EventLog { get; }

        void Rescan();

        void GetSystemInfo(byte logInHandle, out string kernelVersion, out string hardwareVersion, out string serialNumber, out string friendlyName, out ConnectStatusEnum connectStatus);

        void GetHardwareInfo(out int fpgaVersion, out int bootloaderVersion, out string driverVersion, out int ftStatus);
    }

    public class NOAHlink : INOAHlink
    {
        private readonly List<DGA_BT_DRVLib.INOAHlink_Ch> _channels;

        public NOAHlink(params DGA_BT_DRVLib.INOAHlink_Ch[] channels)
        {
            _channels = new List<DGA_BT_DRVLib.INOAHlink_Ch>(channels);
        }

        public string EventLog => string.Empty;

        /// <summary>
        /// The channels are those the driver was given; a rescan finds no others.
        /// </summary>
        public void Rescan()
        {
        }

        public void GetSystemInfo(byte logInHandle, out string kernelVersion, out string hardwareVersion, out string serialNumber, out string friendlyName, out ConnectStatusEnum connectStatus)
        {
            var channel = _channels.Count > 0 ? _channels[0] : null;
            kernelVersion = channel?.KernelVersion;
            hardwareVersion = null;
            serialNumber = channel?.SerialNo;
            friendlyName = channel?.Name;
            connectStatus = channel == null ? ConnectStatusEnum.csUnavailable : (ConnectStatusEnum)channel.ConnectStatus;
        }

        public void GetHardwareInfo(out int fpgaVersion, out int bootloaderVersion, out string driverVersion, out int ftStatus)
        {
            fpgaVersion = 0;
            bootloaderVersion = 0;
            driverVersion = null;
            ftStatus = 0;
        }

        public IEnumerator GetEnumerator() => _channels.GetEnumerator();
    }
}

namespace DGA_BT_DRVLib
{
    public interface INOAHlink_Ch
    {
        string Name { get; }

        string SerialNo { get; }

        /// <summary>
        /// The COM port the channel is reached on, such as "COM5".
        /// </summary>
        string BD_ADDR { get; }

        int ConnectStatus { get; }

        string KernelVersion { get; }
    }
}
