/*
 * Declares managed copies of WinUSB and USB driver structures, plus the USB pipe-type enumeration,
 * so they can be passed to native calls unchanged. The pipe-information structs store their
 * transfer kind as USBD_PIPE_TYPE, and the three time-sync structs all begin with a tracking
 * handle.
 */
using System.Runtime.InteropServices;

namespace Windows.Win32.Devices.Usb
{
    /// <summary>
    /// The values follow the USB transfer-type encoding, so a descriptor's low two attribute bits
    /// map straight onto a member.
    /// </summary>
    internal enum USBD_PIPE_TYPE : int
    {
        UsbdPipeTypeControl = 0,
        UsbdPipeTypeIsochronous = 1,
        UsbdPipeTypeBulk = 2,
        UsbdPipeTypeInterrupt = 3,
    }

    internal struct USB_COMMON_DESCRIPTOR
    {
        internal byte bLength;
        internal byte bDescriptorType;
    }

    /// <summary>
    /// With Pack = 1 no padding goes before the long fields, so the offsets match a tightly packed
    /// native layout.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    internal struct USB_FRAME_NUMBER_AND_QPC_FOR_TIME_SYNC_INFORMATION
    {
        /// <summary>
        /// Avaliable types: HANDLE
        /// </summary>
        internal Foundation.HANDLE TimeTrackingHandle;

        internal uint InputFrameNumber;

        internal uint InputMicroFrameNumber;

        internal long QueryPerformanceCounterAtInputFrameOrMicroFrame;

        internal long QueryPerformanceCounterFrequency;

        internal uint PredictedAccuracyInMicroSeconds;

        internal uint CurrentGenerationID;

        internal long CurrentQueryPerformanceCounter;

        internal uint CurrentHardwareFrameNumber;

        internal uint CurrentHardwareMicroFrameNumber;

        internal uint CurrentUSBFrameNumber;
    }

    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    internal struct USB_START_TRACKING_FOR_TIME_SYNC_INFORMATION
    {
        /// <summary>
        /// Avaliable types: HANDLE
        /// </summary>
        internal Foundation.HANDLE TimeTrackingHandle;

        internal Foundation.BOOLEAN IsStartupDelayTolerable;
    }

    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    internal struct USB_STOP_TRACKING_FOR_TIME_SYNC_INFORMATION
    {
        /// <summary>
        /// Avaliable types: HANDLE
        /// </summary>
        internal Foundation.HANDLE TimeTrackingHandle;
    }

    /// <summary>
    /// This struct has no Pack setting, so fields get natural alignment: PipeType at 0, PipeId at
    /// 4, MaximumPacketSize at 6, Interval at 8, and 12 bytes in total.
    /// </summary>
    internal struct WINUSB_PIPE_INFORMATION
    {
        internal USBD_PIPE_TYPE PipeType;

        internal byte PipeId;

        internal ushort MaximumPacketSize;

        internal byte Interval;
    }

    internal struct WINUSB_PIPE_INFORMATION_EX
    {
        internal USBD_PIPE_TYPE PipeType;

        internal byte PipeId;

        internal ushort MaximumPacketSize;

        internal byte Interval;

        internal uint MaximumBytesPerInterval;
    }
}
