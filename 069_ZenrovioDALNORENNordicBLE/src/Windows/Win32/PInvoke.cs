/*
 * Declares P/Invoke entry points into Kernel32 and the WinUSB library, each bound by exact name
 * and loaded only from System32. It adds overloads that turn pointer parameters into out, ref and
 * in parameters or that accept a SafeHandle. Each overload pins the managed variable with fixed
 * for the length of the native call, so the native side writes straight into the caller's
 * variable. The SafeHandle overloads hold a reference on the handle until the call returns, so it
 * cannot be released while native code uses it. Success is reported as a BOOL. The void* interface
 * handle returned by WinUsb_Initialize is the first argument of most other WinUsb calls.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using Windows.Win32.Foundation;
using Windows.Win32.Devices.Usb;

namespace Windows.Win32
{
    internal static partial class PInvoke
    {
        /// <summary>
        /// SetLastError is set on the Kernel32 imports and on WinUsb_ReadPipe and WinUsb_WritePipe, so
        /// Marshal.GetLastWin32Error reports failures of these calls but not of the other WinUsb calls below.
        /// </summary>
        [DllImport("Kernel32", SetLastError = true, ExactSpelling = true)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.System32)]
        internal static extern BOOL CloseHandle(HANDLE hObject);

        /// <summary>
        /// Cancels I/O that the calling thread issued on hFile. The SafeHandle overload further
        /// down wraps this raw HANDLE form.
        /// </summary>
        [DllImport("Kernel32", SetLastError = true, ExactSpelling = true)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.System32)]
        internal static extern BOOL CancelIo(HANDLE hFile);

        /// <summary>
        /// Unlike CancelIo, this cancels I/O issued by any thread on the handle. A null
        /// lpOverlapped cancels all of it; otherwise only the request that used that
        /// NativeOverlapped is cancelled.
        /// </summary>
        [DllImport("Kernel32", SetLastError = true, ExactSpelling = true)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.System32)]
        internal static unsafe extern BOOL CancelIoEx(
            HANDLE hFile, [global::System.Runtime.InteropServices.Optional] global::System.Threading.NativeOverlapped* lpOverlapped);

        /// <summary>
        /// Apart from WinUsb_ReadPipe and WinUsb_WritePipe, the WinUsb imports do not set SetLastError,
        /// so the runtime does not capture the thread's last error after them.
        /// </summary>
        [DllImport("WinUsb", ExactSpelling = true)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.System32)]
        internal static unsafe extern BOOL WinUsb_Initialize(
            HANDLE DeviceHandle, void** InterfaceHandle);

        /// <summary>
        /// Releases an interface handle obtained from WinUsb_Initialize or
        /// WinUsb_GetAssociatedInterface, and the pointer must not be used afterwards.
        /// </summary>
        [DllImport("WinUsb", ExactSpelling = true)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.System32)]
        internal static unsafe extern BOOL WinUsb_Free(
            void* InterfaceHandle);

        /// <summary>
        /// Raw form that writes the associated handle through a void**. The out overload below pins
        /// the caller's variable and forwards here.
        /// </summary>
        [DllImport("WinUsb", ExactSpelling = true)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.System32)]
        internal static unsafe extern BOOL WinUsb_GetAssociatedInterface(
            void* InterfaceHandle, byte AssociatedInterfaceIndex, void** AssociatedInterfaceHandle);

        /// <summary>
        /// Copies the requested descriptor into Buffer, up to BufferLength bytes, and writes the
        /// number of bytes copied to LengthTransferred.
        /// </summary>
        [DllImport("WinUsb", ExactSpelling = true)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.System32)]
        internal static unsafe extern BOOL WinUsb_GetDescriptor(
            void* InterfaceHandle, byte DescriptorType, byte Index, ushort LanguageID,
            [global::System.Runtime.InteropServices.Optional] byte* Buffer, uint BufferLength,
            uint* LengthTransferred);

        /// <summary>
        /// Fills the caller-supplied USB_INTERFACE_DESCRIPTOR for the given alternate setting of
        /// the interface.
        /// </summary>
        [DllImport("WinUsb", ExactSpelling = true)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.System32)]
        internal static unsafe extern BOOL WinUsb_QueryInterfaceSettings(
            void* InterfaceHandle, byte AlternateInterfaceNumber,
            USB_INTERFACE_DESCRIPTOR* UsbAltInterfaceDescriptor);

        /// <summary>
        /// BufferLength is both input and output: the caller sets it to the size of Buffer and
        /// reads back the size written. This is why the overload below takes it by ref rather than
        /// out.
        /// </summary>
        [DllImport("WinUsb", ExactSpelling = true)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.System32)]
        internal static unsafe extern BOOL WinUsb_QueryDeviceInformation(
            void* InterfaceHandle, uint InformationType, uint* BufferLength, void* Buffer);

        /// <summary>
        /// Selects an alternate setting by number, and WinUsb_GetCurrentAlternateSetting reads the
        /// selection back.
        /// </summary>
        [DllImport("WinUsb", ExactSpelling = true)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.System32)]
        internal static unsafe extern BOOL WinUsb_SetCurrentAlternateSetting(
            void* InterfaceHandle, byte SettingNumber);

        [DllImport("WinUsb", ExactSpelling = true)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.System32)]
        internal static unsafe extern BOOL WinUsb_GetCurrentAlternateSetting(
            void* InterfaceHandle, byte* SettingNumber);

        /// <summary>
        /// PipeIndex counts pipes within the alternate setting and is not an endpoint address. The
        /// pipe ID taken by the read, write and policy calls comes from the returned
        /// WINUSB_PIPE_INFORMATION.
        /// </summary>
        [DllImport("WinUsb", ExactSpelling = true)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.System32)]
        internal static unsafe extern BOOL WinUsb_QueryPipe(
            void* InterfaceHandle, byte AlternateInterfaceNumber, byte PipeIndex, WINUSB_PIPE_INFORMATION* PipeInformation);

        /// <summary>
        /// Extended form of WinUsb_QueryPipe that fills WINUSB_PIPE_INFORMATION_EX instead.
        /// </summary>
        [DllImport("WinUsb", ExactSpelling = true)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.System32)]
        internal static unsafe extern BOOL WinUsb_QueryPipeEx(
            void* InterfaceHandle, byte AlternateSettingNumber, byte PipeIndex, WINUSB_PIPE_INFORMATION_EX* PipeInformationEx);

        /// <summary>
        /// Sets a per-pipe policy. Value points to ValueLength bytes whose meaning depends on
        /// PolicyType.
        /// </summary>
        [DllImport("WinUsb", ExactSpelling = true)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.System32)]
        internal static unsafe extern BOOL WinUsb_SetPipePolicy(
            void* InterfaceHandle, byte PipeID, uint PolicyType, uint ValueLength, void* Value);

        /// <summary>
        /// ValueLength is in/out, so the ref overload below pins it while native code reads the
        /// buffer size and writes back the length returned.
        /// </summary>
        [DllImport("WinUsb", ExactSpelling = true)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.System32)]
        internal static unsafe extern BOOL WinUsb_GetPipePolicy(
            void* InterfaceHandle, byte PipeID, uint PolicyType, uint* ValueLength, void* Value);

        /// <summary>
        /// With a null Overlapped, the read completes before returning and LengthTransferred
        /// receives the byte count. With an overlapped request the call can return false while the
        /// read is still pending, and Marshal.GetLastWin32Error then distinguishes pending from
        /// failed.
        /// </summary>
        [DllImport("WinUsb", SetLastError = true, ExactSpelling = true)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.System32)]
        internal static unsafe extern BOOL WinUsb_ReadPipe(
            void* InterfaceHandle, byte PipeID, [global::System.Runtime.InteropServices.Optional] byte* Buffer, uint BufferLength,
            [global::System.Runtime.InteropServices.Optional] uint* LengthTransferred, [global::System.Runtime.InteropServices.Optional] global::System.Threading.NativeOverlapped* Overlapped);

        /// <summary>
        /// Follows the same completion rules as WinUsb_ReadPipe, but Buffer is not optional here.
        /// The byte count of an overlapped write is collected later through
        /// WinUsb_GetOverlappedResult.
        /// </summary>
        [DllImport("WinUsb", SetLastError = true, ExactSpelling = true)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.System32)]
        internal static unsafe extern BOOL WinUsb_WritePipe(
            void* InterfaceHandle, byte PipeID, byte* Buffer, uint BufferLength,
            [global::System.Runtime.InteropServices.Optional] uint* LengthTransferred, [global::System.Runtime.InteropServices.Optional] global::System.Threading.NativeOverlapped* Overlapped);

        /// <summary>
        /// The setup packet is passed by value. Buffer holds the data stage, read or written
        /// depending on the direction encoded in the packet's request type.
        /// </summary>
        [DllImport("WinUsb", ExactSpelling = true)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.System32)]
        internal static unsafe extern BOOL WinUsb_ControlTransfer(
            void* InterfaceHandle, WINUSB_SETUP_PACKET SetupPacket, [global::System.Runtime.InteropServices.Optional] byte* Buffer, uint BufferLength, [global::System.Runtime.InteropServices.Optional] uint* LengthTransferred, [global::System.Runtime.InteropServices.Optional] global::System.Threading.NativeOverlapped* Overlapped);

        /// <summary>
        /// Clears a stall condition on the pipe identified by PipeID.
        /// </summary>
        [DllImport("WinUsb", ExactSpelling = true)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.System32)]
        internal static unsafe extern BOOL WinUsb_ResetPipe(
            void* InterfaceHandle, byte PipeID);

        /// <summary>
        /// Cancels the transfers pending on the given pipe.
        /// </summary>
        [DllImport("WinUsb", ExactSpelling = true)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.System32)]
        internal static unsafe extern BOOL WinUsb_AbortPipe(
            void* InterfaceHandle, byte PipeID);

        /// <summary>
        /// Discards data the driver has buffered for the given pipe.
        /// </summary>
        [DllImport("WinUsb", ExactSpelling = true)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.System32)]
        internal static unsafe extern BOOL WinUsb_FlushPipe(
            void* InterfaceHandle, byte PipeID);

        /// <summary>
        /// Device-wide counterpart of WinUsb_SetPipePolicy, using the same PolicyType, ValueLength
        /// and value-pointer convention.
        /// </summary>
        [DllImport("WinUsb", ExactSpelling = true)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.System32)]
        internal static unsafe extern BOOL WinUsb_SetPowerPolicy(
            void* InterfaceHandle, uint PolicyType, uint ValueLength, void* Value);

        /// <summary>
        /// The ref overload below pins ValueLength for the same in/out size exchange as
        /// WinUsb_GetPipePolicy.
        /// </summary>
        [DllImport("WinUsb", ExactSpelling = true)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.System32)]
        internal static unsafe extern BOOL WinUsb_GetPowerPolicy(
            void* InterfaceHandle, uint PolicyType, uint* ValueLength, void* Value);

        /// <summary>
        /// Collects the outcome of an overlapped WinUsb call. A true bWait blocks until that
        /// request ends, while false returns at once whether or not it has finished.
        /// </summary>
        [DllImport("WinUsb", ExactSpelling = true)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.System32)]
        internal static unsafe extern BOOL WinUsb_GetOverlappedResult(
            void* InterfaceHandle, global::System.Threading.NativeOverlapped* lpOverlapped, uint* lpNumberOfBytesTransferred, BOOL bWait);

        /// <summary>
        /// Searches the configuration descriptor, starting at StartPosition, for an interface
        /// descriptor matching the given values, where -1 leaves a field unmatched. The result
        /// points into the caller's descriptor memory rather than into a copy.
        /// </summary>
        [DllImport("WinUsb", ExactSpelling = true)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.System32)]
        internal static unsafe extern USB_INTERFACE_DESCRIPTOR* WinUsb_ParseConfigurationDescriptor(
            USB_CONFIGURATION_DESCRIPTOR* ConfigurationDescriptor, void* StartPosition, int InterfaceNumber,
            int AlternateSetting, int InterfaceClass, int InterfaceSubClass, int InterfaceProtocol);

        /// <summary>
        /// Walks TotalLength bytes of DescriptorBuffer from StartPosition and returns a pointer to
        /// the first descriptor of DescriptorType. That pointer refers into the caller's buffer.
        /// </summary>
        [DllImport("WinUsb", ExactSpelling = true)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.System32)]
        internal static unsafe extern USB_COMMON_DESCRIPTOR* WinUsb_ParseDescriptors(
            void* DescriptorBuffer, uint TotalLength, void* StartPosition, int DescriptorType);

        /// <summary>
        /// Reads the current bus frame number along with the performance-counter timestamp taken at
        /// that moment.
        /// </summary>
        [DllImport("WinUsb", ExactSpelling = true)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.System32)]
        internal static unsafe extern BOOL WinUsb_GetCurrentFrameNumber(
            void* InterfaceHandle, uint* CurrentFrameNumber, long* TimeStamp);

        /// <summary>
        /// Brings a frame number read earlier up to date from its TimeStamp, rewriting
        /// CurrentFrameNumber in place; hence the ref overload below.
        /// </summary>
        [DllImport("WinUsb", ExactSpelling = true)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.System32)]
        internal static unsafe extern BOOL WinUsb_GetAdjustedFrameNumber(
            uint* CurrentFrameNumber, long TimeStamp);

        /// <summary>
        /// Registers BufferLength bytes at Buffer for isochronous transfers on PipeID and returns a
        /// handle. The buffer must stay at the same address until WinUsb_UnregisterIsochBuffer
        /// releases that handle.
        /// </summary>
        [DllImport("WinUsb", ExactSpelling = true)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.System32)]
        internal static unsafe extern BOOL WinUsb_RegisterIsochBuffer(
            void* InterfaceHandle, byte PipeID, byte* Buffer, uint BufferLength, void** IsochBufferHandle);

        /// <summary>
        /// Releases a handle from WinUsb_RegisterIsochBuffer. The isochronous read and write calls
        /// below take that buffer handle, not an interface handle.
        /// </summary>
        [DllImport("WinUsb", ExactSpelling = true)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.System32)]
        internal static unsafe extern BOOL WinUsb_UnregisterIsochBuffer(
            void* IsochBufferHandle);

        /// <summary>
        /// Offset and Length select a region of the registered buffer, and FrameNumber names the
        /// frame the transfer starts in.
        /// </summary>
        [DllImport("WinUsb", ExactSpelling = true)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.System32)]
        internal static unsafe extern BOOL WinUsb_WriteIsochPipe(
            void* BufferHandle, uint Offset, uint Length, uint* FrameNumber, [global::System.Runtime.InteropServices.Optional] global::System.Threading.NativeOverlapped* Overlapped);

        /// <summary>
        /// The NumberOfPackets entries of IsoPacketDescriptors receive the per-packet results of
        /// the read.
        /// </summary>
        [DllImport("WinUsb", ExactSpelling = true)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.System32)]
        internal static unsafe extern BOOL WinUsb_ReadIsochPipe(
            void* BufferHandle, uint Offset, uint Length, uint* FrameNumber, uint NumberOfPackets,
            USBD_ISO_PACKET_DESCRIPTOR* IsoPacketDescriptors, [global::System.Runtime.InteropServices.Optional] global::System.Threading.NativeOverlapped* Overlapped);

        /// <summary>
        /// Lets the driver choose the starting frame. ContinueStream asks for the transfer to
        /// follow the previous one on the pipe without a gap.
        /// </summary>
        [DllImport("WinUsb", ExactSpelling = true)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.System32)]
        internal static unsafe extern BOOL WinUsb_WriteIsochPipeAsap(
            void* BufferHandle, uint Offset, uint Length, BOOL ContinueStream, [global::System.Runtime.InteropServices.Optional] global::System.Threading.NativeOverlapped* Overlapped);

        /// <summary>
        /// Read counterpart of WinUsb_WriteIsochPipeAsap, filling NumberOfPackets isochronous
        /// packet descriptors.
        /// </summary>
        [DllImport("WinUsb", ExactSpelling = true)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.System32)]
        internal static unsafe extern BOOL WinUsb_ReadIsochPipeAsap(
            void* BufferHandle, uint Offset, uint Length, BOOL ContinueStream, uint NumberOfPackets,
            USBD_ISO_PACKET_DESCRIPTOR* IsoPacketDescriptors, [global::System.Runtime.InteropServices.Optional] global::System.Threading.NativeOverlapped* Overlapped);

        /// <summary>
        /// Begins time-sync tracking on the interface, which WinUsb_StopTrackingForTimeSync later
        /// ends.
        /// </summary>
        [DllImport("WinUsb", ExactSpelling = true)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.System32)]
        internal static unsafe extern BOOL WinUsb_StartTrackingForTimeSync(
            void* InterfaceHandle, USB_START_TRACKING_FOR_TIME_SYNC_INFORMATION* StartTrackingInfo);

        /// <summary>
        /// Fills the structure with a frame number and its matching performance-counter value, once
        /// tracking has been started.
        /// </summary>
        [DllImport("WinUsb", ExactSpelling = true)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.System32)]
        internal static unsafe extern BOOL WinUsb_GetCurrentFrameNumberAndQpc(
            void* InterfaceHandle, USB_FRAME_NUMBER_AND_QPC_FOR_TIME_SYNC_INFORMATION* FrameQpcInfo);

        /// <summary>
        /// Ends the tracking begun by WinUsb_StartTrackingForTimeSync.
        /// </summary>
        [DllImport("WinUsb", ExactSpelling = true)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.System32)]
        internal static unsafe extern BOOL WinUsb_StopTrackingForTimeSync(
            void* InterfaceHandle, USB_STOP_TRACKING_FOR_TIME_SYNC_INFORMATION* StopTrackingInfo);
    }
}

namespace Windows.Win32
{
    internal static partial class PInvoke
    {
        /// <summary>
        /// A null hFile becomes default(HANDLE), a zero handle, instead of throwing. Otherwise the
        /// handle's reference count is raised for the duration of the native call.
        /// </summary>
        internal static BOOL CancelIo(SafeHandle hFile)
        {
            // Records whether DangerousAddRef took a reference, so the finally block releases
            // exactly the reference that was taken and no other.
            bool hFileAddRef = false;
            try
            {
                HANDLE hFileLocal;
                // The is object test is a null check that ignores any overloaded equality
                // operators.
                if (hFile is object)
                {
                    // The flag is set only once the count has been incremented. If the handle is
                    // already closed this throws and the flag stays false, so finally does
                    // nothing.
                    hFile.DangerousAddRef(ref hFileAddRef);
                    // The raw value is read only after AddRef, so disposing the SafeHandle on
                    // another thread cannot free it before CancelIo runs.
                    hFileLocal = (HANDLE)hFile.DangerousGetHandle();
                }
                else
                {
                    hFileLocal = default(HANDLE);
                }
                return CancelIo(hFileLocal);
            }
            finally
            {
                // Runs even when the native call throws. Releasing without a matching AddRef would
                // unbalance the count, which is why the flag is tested.
                if (hFileAddRef) hFile.DangerousRelease();
            }
        }

        /// <summary>
        /// Guards DeviceHandle the same way as CancelIo above. On success, InterfaceHandle holds
        /// the handle the caller must eventually pass to WinUsb_Free.
        /// </summary>
        internal static unsafe BOOL WinUsb_Initialize(
            SafeHandle DeviceHandle, out void* InterfaceHandle)
        {
            bool DeviceHandleAddRef = false;
            try
            {
                // An out argument may be a field inside a heap object, so fixed keeps its address
                // stable while native code writes through the void**.
                fixed (void** InterfaceHandlePtr = &InterfaceHandle)
                {
                    HANDLE DeviceHandleLocal;
                    if (DeviceHandle is object)
                    {
                        DeviceHandle.DangerousAddRef(ref DeviceHandleAddRef);
                        DeviceHandleLocal = (HANDLE)DeviceHandle.DangerousGetHandle();
                    }
                    else
                    {
                        DeviceHandleLocal = default(HANDLE);
                    }
                    // Returning inside both fixed and try means the pin and the extra reference
                    // are released only after the native call finishes.
                    return WinUsb_Initialize(DeviceHandleLocal, InterfaceHandlePtr);
                }
            }
            finally
            {
                if (DeviceHandleAddRef) DeviceHandle.DangerousRelease();
            }
        }

        /// <summary>
        /// Uses the same out-pinning pattern. The associated handle it yields is separate and is
        /// also released with WinUsb_Free.
        /// </summary>
        internal static unsafe BOOL WinUsb_GetAssociatedInterface(
            void* InterfaceHandle, byte AssociatedInterfaceIndex, out void* AssociatedInterfaceHandle)
        {
            fixed (void** AssociatedInterfaceHandlePtr = &AssociatedInterfaceHandle)
            {
                return WinUsb_GetAssociatedInterface(InterfaceHandle, AssociatedInterfaceIndex, AssociatedInterfaceHandlePtr);
            }
        }

        /// <summary>
        /// Buffer stays a raw pointer so the caller can supply stack or already-pinned memory. Only
        /// the byte count becomes an out parameter.
        /// </summary>
        internal static unsafe BOOL WinUsb_GetDescriptor(
            void* InterfaceHandle, byte DescriptorType, byte Index, ushort LanguageID,
            byte* Buffer, uint BufferLength, out uint LengthTransferred)
        {
            fixed (uint* LengthTransferredPtr = &LengthTransferred)
            {
                return WinUsb_GetDescriptor(InterfaceHandle, DescriptorType, Index, LanguageID, Buffer, BufferLength, LengthTransferredPtr);
            }
        }

        /// <summary>
        /// The structure is pinned so native code fills it in place. Its contents are meaningful
        /// only when the result is true.
        /// </summary>
        internal static unsafe BOOL WinUsb_QueryInterfaceSettings(
            void* InterfaceHandle, byte AlternateInterfaceNumber, out USB_INTERFACE_DESCRIPTOR UsbAltInterfaceDescriptor)
        {
            fixed (USB_INTERFACE_DESCRIPTOR* UsbAltInterfaceDescriptorPtr = &UsbAltInterfaceDescriptor)
            {
                return WinUsb_QueryInterfaceSettings(InterfaceHandle, AlternateInterfaceNumber, UsbAltInterfaceDescriptorPtr);
            }
        }

        /// <summary>
        /// Takes BufferLength by ref because native code reads it before writing. For example, a
        /// caller passing a 4-byte Buffer sets BufferLength to 4 and reads back the count actually
        /// filled.
        /// </summary>
        internal static unsafe BOOL WinUsb_QueryDeviceInformation(
            void* InterfaceHandle, uint InformationType, ref uint BufferLength, void* Buffer)
        {
            fixed (uint* BufferLengthPtr = &BufferLength)
            {
                return WinUsb_QueryDeviceInformation(InterfaceHandle, InformationType, BufferLengthPtr, Buffer);
            }
        }

        /// <summary>
        /// Pins the one-byte out variable so the current setting number is written straight into
        /// it.
        /// </summary>
        internal static unsafe BOOL WinUsb_GetCurrentAlternateSetting(
            void* InterfaceHandle, out byte SettingNumber)
        {
            fixed (byte* SettingNumberPtr = &SettingNumber)
            {
                return WinUsb_GetCurrentAlternateSetting(InterfaceHandle, SettingNumberPtr);
            }
        }

        /// <summary>
        /// Pins the out structure so native code writes the pipe description directly into the
        /// caller's variable.
        /// </summary>
        internal static unsafe BOOL WinUsb_QueryPipe(
            void* InterfaceHandle, byte AlternateInterfaceNumber, byte PipeIndex, out WINUSB_PIPE_INFORMATION PipeInformation)
        {
            fixed (WINUSB_PIPE_INFORMATION* PipeInformationPtr = &PipeInformation)
            {
                return WinUsb_QueryPipe(InterfaceHandle, AlternateInterfaceNumber, PipeIndex, PipeInformationPtr);
            }
        }

        /// <summary>
        /// Same pinning as WinUsb_QueryPipe, for the extended structure.
        /// </summary>
        internal static unsafe BOOL WinUsb_QueryPipeEx(
            void* InterfaceHandle, byte AlternateSettingNumber, byte PipeIndex, out WINUSB_PIPE_INFORMATION_EX PipeInformationEx)
        {
            fixed (WINUSB_PIPE_INFORMATION_EX* PipeInformationExPtr = &PipeInformationEx)
            {
                return WinUsb_QueryPipeEx(InterfaceHandle, AlternateSettingNumber, PipeIndex, PipeInformationExPtr);
            }
        }

        /// <summary>
        /// The ref length is pinned so the native call can read the buffer size and replace it with
        /// the length returned.
        /// </summary>
        internal static unsafe BOOL WinUsb_GetPipePolicy(
            void* InterfaceHandle, byte PipeID, uint PolicyType, ref uint ValueLength, void* Value)
        {
            fixed (uint* ValueLengthPtr = &ValueLength)
            {
                return WinUsb_GetPipePolicy(InterfaceHandle, PipeID, PolicyType, ValueLengthPtr, Value);
            }
        }

        /// <summary>
        /// Same in/out length handling as WinUsb_GetPipePolicy, applied to the device power policy.
        /// </summary>
        internal static unsafe BOOL WinUsb_GetPowerPolicy(
            void* InterfaceHandle, uint PolicyType, ref uint ValueLength, void* Value)
        {
            fixed (uint* ValueLengthPtr = &ValueLength)
            {
                return WinUsb_GetPowerPolicy(InterfaceHandle, PolicyType, ValueLengthPtr, Value);
            }
        }

        /// <summary>
        /// With in, the NativeOverlapped is taken by reference, so the pointer handed to native
        /// code is the address of the variable the caller passes, not of a copy.
        /// </summary>
        internal static unsafe BOOL WinUsb_GetOverlappedResult(
            void* InterfaceHandle, in global::System.Threading.NativeOverlapped lpOverlapped, out uint lpNumberOfBytesTransferred, BOOL bWait)
        {
            // The two fixed statements are stacked so both pointers stay pinned across the single
            // native call.
            fixed (uint* lpNumberOfBytesTransferredPtr = &lpNumberOfBytesTransferred)
            fixed (global::System.Threading.NativeOverlapped* lpOverlappedPtr = &lpOverlapped)
            {
                return WinUsb_GetOverlappedResult(InterfaceHandle, lpOverlappedPtr, lpNumberOfBytesTransferredPtr, bWait);
            }
        }

        /// <summary>
        /// The parser reads beyond the structure itself, so the descriptor passed here must head a
        /// buffer that holds the whole configuration.
        /// </summary>
        internal static unsafe USB_INTERFACE_DESCRIPTOR* WinUsb_ParseConfigurationDescriptor(
            in USB_CONFIGURATION_DESCRIPTOR ConfigurationDescriptor, void* StartPosition, int InterfaceNumber,
            int AlternateSetting, int InterfaceClass, int InterfaceSubClass, int InterfaceProtocol)
        {
            fixed (USB_CONFIGURATION_DESCRIPTOR* ConfigurationDescriptorPtr = &ConfigurationDescriptor)
            {
                return WinUsb_ParseConfigurationDescriptor(ConfigurationDescriptorPtr, StartPosition, InterfaceNumber, AlternateSetting, InterfaceClass, InterfaceSubClass, InterfaceProtocol);
            }
        }

        /// <summary>
        /// Pins both out variables so the frame number and its timestamp are written straight into
        /// them.
        /// </summary>
        internal static unsafe BOOL WinUsb_GetCurrentFrameNumber(
            void* InterfaceHandle, out uint CurrentFrameNumber, out long TimeStamp)
        {
            fixed (uint* CurrentFrameNumberPtr = &CurrentFrameNumber)
            fixed (long* TimeStampPtr = &TimeStamp)
            {
                return WinUsb_GetCurrentFrameNumber(InterfaceHandle, CurrentFrameNumberPtr, TimeStampPtr);
            }
        }

        /// <summary>
        /// CurrentFrameNumber is read and rewritten by native code, which is why it is pinned by
        /// ref rather than out.
        /// </summary>
        internal static unsafe BOOL WinUsb_GetAdjustedFrameNumber(
            ref uint CurrentFrameNumber, long TimeStamp)
        {
            fixed (uint* CurrentFrameNumberPtr = &CurrentFrameNumber)
            {
                return WinUsb_GetAdjustedFrameNumber(CurrentFrameNumberPtr, TimeStamp);
            }
        }

        /// <summary>
        /// Buffer is passed as a ref to the first byte of the caller's buffer, and BufferLength
        /// bytes from that address are registered.
        /// </summary>
        internal static unsafe BOOL WinUsb_RegisterIsochBuffer(
            void* InterfaceHandle, byte PipeID, ref byte Buffer, uint BufferLength, out void* IsochBufferHandle)
        {
            // Pins both the handle slot and the buffer's first byte for the duration of the
            // registration call.
            fixed (void** IsochBufferHandlePtr = &IsochBufferHandle)
            fixed (byte* BufferPtr = &Buffer)
            {
                return WinUsb_RegisterIsochBuffer(InterfaceHandle, PipeID, BufferPtr, BufferLength, IsochBufferHandlePtr);
            }
        }

        /// <summary>
        /// in passes the address of the caller's structure rather than a copy, pinned for the call.
        /// </summary>
        internal static unsafe BOOL WinUsb_StartTrackingForTimeSync(
            void* InterfaceHandle, in USB_START_TRACKING_FOR_TIME_SYNC_INFORMATION StartTrackingInfo)
        {
            fixed (USB_START_TRACKING_FOR_TIME_SYNC_INFORMATION* StartTrackingInfoPtr = &StartTrackingInfo)
            {
                return WinUsb_StartTrackingForTimeSync(InterfaceHandle, StartTrackingInfoPtr);
            }
        }

        /// <summary>
        /// Passes the structure's address with the same in-and-fixed pattern as
        /// WinUsb_StartTrackingForTimeSync.
        /// </summary>
        internal static unsafe BOOL WinUsb_GetCurrentFrameNumberAndQpc(
            void* InterfaceHandle, in USB_FRAME_NUMBER_AND_QPC_FOR_TIME_SYNC_INFORMATION FrameQpcInfo)
        {
            fixed (USB_FRAME_NUMBER_AND_QPC_FOR_TIME_SYNC_INFORMATION* FrameQpcInfoPtr = &FrameQpcInfo)
            {
                return WinUsb_GetCurrentFrameNumberAndQpc(InterfaceHandle, FrameQpcInfoPtr);
            }
        }

        /// <summary>
        /// Passes the stop structure's address with the same in-and-fixed pattern.
        /// </summary>
        internal static unsafe BOOL WinUsb_StopTrackingForTimeSync(
            void* InterfaceHandle, in USB_STOP_TRACKING_FOR_TIME_SYNC_INFORMATION StopTrackingInfo)
        {
            fixed (USB_STOP_TRACKING_FOR_TIME_SYNC_INFORMATION* StopTrackingInfoPtr = &StopTrackingInfo)
            {
                return WinUsb_StopTrackingForTimeSync(InterfaceHandle, StopTrackingInfoPtr);
            }
        }
    }
}
