/*
 * Talks to a USB device through WinUSB. OpenConnection opens the device interface path with
 * overlapped file access, retrying while the device is unavailable, and wraps the WinUSB interface
 * handle in DeviceHandle. It then sets pipe policies and flushes both pipes before marking the
 * connection open. WriteToBuffer and ReadAsync run blocking transfers on fixed endpoints and
 * return tasks that are already finished. IsOpen and OpenEvent change together under one lock, so
 * WaitForOpen callers resume once opening succeeds. CloseConnection aborts both pipes, then
 * disposes the WinUSB handle before the file handle it was made from.
 */
using Microsoft.Extensions.Logging;

using Nito.AsyncEx;

using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using System.Runtime.InteropServices;

using Zenrovio.DALNOREN.NordicBLE.Communication.Serial.Config;
using static Vanara.PInvoke.Kernel32;
using Windows.Win32;
using Windows.Win32.Devices.Usb;
using Windows.Win32.Foundation;
using System.Runtime.InteropServices.ComTypes;
using Zenrovio.DALNOREN.NordicBLE.IoC;
using System.Runtime.CompilerServices;

namespace Zenrovio.DALNOREN.NordicBLE.Communication.Usb;

public class UsbProgrammer : IUsbProgrammer
{
    /// <summary>
    /// Owns the interface handle returned by WinUsb_Initialize and frees it with WinUsb_Free rather
    /// than closing it as a file handle.
    /// </summary>
    class DeviceHandle : Vanara.PInvoke.SafeHANDLE
    {
        private bool _refAdded = false;

        public DeviceHandle(IntPtr handle) : base(handle, true)
        {
            this.handle = handle;
        }
        /// <summary>
        /// Returns true without freeing when the handle is already closed, null or invalid. After
        /// freeing it zeroes the field, so a second release does not free again.
        /// </summary>
        protected override unsafe bool InternalReleaseHandle()
        {
            if (_refAdded)
            {
                base.DangerousRelease();
                _refAdded = false;
            }
            if (base.IsClosed || base.IsNull || IsInvalid)
            {
                return true;
            }
            var result = global::Windows.Win32.PInvoke.WinUsb_Free(GetPointer().ToPointer());
            handle = IntPtr.Zero;
            return result;
        }

        /// <summary>
        /// Frees the WinUSB handle right away, then lets the base class finish disposing; the
        /// zeroed field keeps any later release from calling WinUsb_Free twice.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            this.ReleaseHandle();
            base.Dispose(disposing);
        }

        public IntPtr GetPointer()
        {
            return handle;
        }
    }

    /// <summary>
    /// Endpoint addresses for the transfers: by USB convention the high bit in 0x83 marks the
    /// device-to-host (IN) direction, so reads use 0x83 and writes use 0x03 of the same endpoint
    /// number.
    /// </summary>
    private const byte EpWriteIndex = 0x03;
    private const byte EpReadIndex = 0x83;
    /// <summary>
    /// Policy types passed to WinUsb_SetPipePolicy in OpenConnection: automatic stall clearing for
    /// the read pipe and a transfer timeout for the write pipe.
    /// </summary>
    private const uint AutoClearStallPolicy = 2;
    private const uint PipeTransferTimeoutPolicy = 3;

    SafeHFILE? _usbFileHandle;
    DeviceHandle? _deviceHandle;

    protected AsyncManualResetEvent OpenEvent { get; set; } = new AsyncManualResetEvent(false);
    private bool _isOpen;
    private readonly object _openLock = new object();
    public bool IsOpen
    {
        get
        {
            lock (_openLock)
                return _isOpen;
        }
        // Sets the flag and the event together under the lock, so WaitForOpen waiters are released
        // when IsOpen becomes true, and later waiters block again once it turns false.
        protected set
        {
            lock (_openLock)
            {
                _isOpen = value;
                if (value)
                {
                    OpenEvent.Set();
                }
                else
                {
                    OpenEvent.Reset();
                }
            }
        }
    }

    protected AsyncManualResetEvent _openEvent = new AsyncManualResetEvent(false);

    public string Name { get; }
    public ILogger Log { get; }


    readonly byte[] _readBuffer = new byte[256];
    readonly byte[] _writeBuffer = new byte[256];

    /// <summary>
    /// Throws ArgumentNullException for a null or empty path; the path is kept as Name and later
    /// handed to CreateFile.
    /// </summary>
    public UsbProgrammer(string deviceInterfacePath)
    {
        if (string.IsNullOrEmpty(deviceInterfacePath))
        {
            throw new ArgumentNullException("deviceInterfacePath");
        }

        Name = deviceInterfacePath;
        Log = NordicBLEInstanceProvider.RequestLogInstanceFromProvider(nameof(UsbProgrammer));
    }

    public Task CloseConnection()
    {
        return CloseConnection(CancellationToken.None);
    }
    /// <summary>
    /// Clearing IsOpen first makes a repeated close return early and resets OpenEvent. The pipe
    /// aborts cancel pending transfers, and their failures are ignored because the handles are torn
    /// down next.
    /// </summary>
    public unsafe Task CloseConnection(CancellationToken token)
    {
        if (!IsOpen)
        {
            return Task.CompletedTask;
        }

        IsOpen = false;
        try
        {
            _ = PInvoke.WinUsb_AbortPipe(_deviceHandle.GetPointer().ToPointer(), EpWriteIndex);
            _ = PInvoke.WinUsb_AbortPipe(_deviceHandle.GetPointer().ToPointer(), EpReadIndex);
        }
        catch
        {
            //do nothing here because we're closing out
        }

        // The WinUSB handle is disposed before the file handle it was created from.
        _deviceHandle.Dispose();
        _deviceHandle = null;

        _usbFileHandle.Dispose();
        _usbFileHandle = null;
        return Task.CompletedTask;
    }

    public Task FlushBuffers(params FlushBufferTarget[] targets)
    {
        return FlushBuffers(CancellationToken.None, targets);
    }
    /// <summary>
    /// Aborts pending transfers on both endpoints before flushing their buffered data; it uses
    /// _deviceHandle directly, so it needs an open connection.
    /// </summary>
    public unsafe Task FlushBuffers(CancellationToken token, params FlushBufferTarget[] targets)
    {        
        _ = PInvoke.WinUsb_AbortPipe(_deviceHandle.GetPointer().ToPointer(), EpWriteIndex);
        _ = PInvoke.WinUsb_AbortPipe(_deviceHandle.GetPointer().ToPointer(), EpReadIndex);

        PInvoke.WinUsb_FlushPipe(_deviceHandle.GetPointer().ToPointer(), EpReadIndex);
        PInvoke.WinUsb_FlushPipe(_deviceHandle.GetPointer().ToPointer(), EpWriteIndex);

        return Task.CompletedTask;
    }
    public Task OpenConnection(TimeSpan maxWait)
    {
        return OpenConnection(maxWait, CancellationToken.None);
    }
    public async Task OpenConnection(TimeSpan maxWait, CancellationToken token)
    {
        // Opens the path for read and write with FILE_FLAG_OVERLAPPED, which WinUsb_Initialize
        // expects of its file handle; the result is stored in _usbFileHandle even when it is
        // invalid.
        bool DeviceOpen()
        {
            _usbFileHandle = CreateFile(Name,
                Vanara.PInvoke.Kernel32.FileAccess.GENERIC_READ | Vanara.PInvoke.Kernel32.FileAccess.GENERIC_WRITE,
                FileShare.ReadWrite, null, FileMode.Open, Vanara.PInvoke.FileFlagsAndAttributes.FILE_FLAG_OVERLAPPED | Vanara.PInvoke.FileFlagsAndAttributes.FILE_ATTRIBUTE_NORMAL);



            return !_usbFileHandle.IsInvalid;
        }
        //retry our open in case we've recently enumerated the device while another codebase was also enumerating the device ... weird scenario but
        //early versions of this codebase seemed to be forgiving of this scenario
        int retries = 10;
        // Makes up to 10 attempts with a 250 ms pause between them and none after the last, so a
        // device that never opens fails after about 2.25 s of waiting.
        for (int i = 0; i < retries; i++)
        {
            if (DeviceOpen())
            {
                break;
            }
            
            if (i < (retries - 1))
            {
                await Task.Delay(TimeSpan.FromMilliseconds(250)).ConfigureAwait(false);
            }
        }

        try
        {
            // This check uses the handle from the last attempt; if every attempt failed, it is
            // invalid and the exception lands in the catch below.
            if (_usbFileHandle.IsInvalid)
            {
                throw new InvalidOperationException($"Could not open overlapped IO file handle at {Name}, dongle is probably still enumerating.");
            }

            unsafe
            {
                // GetLastError().ThrowIfFailed() throws for a recorded Win32 error; the following
                // exception covers a failure that left no error code.
                if (!PInvoke.WinUsb_Initialize(_usbFileHandle, out void* initHandle))
                {
                    GetLastError().ThrowIfFailed();
                    throw new InvalidOperationException($"WinUSB Initialize failed with a non-zero GetLastError result.");
                }
                var handle = new IntPtr(initHandle);
                _deviceHandle = new DeviceHandle(handle);
                var wp = _deviceHandle.GetPointer().ToPointer();
                // Pipe index 0 of interface 0 is taken as the write pipe and index 1 as the read
                // pipe; only their PipeId values are used below.
                _ = PInvoke.WinUsb_QueryPipe(wp, 0, 0,
                    out WINUSB_PIPE_INFORMATION write);
                _ = PInvoke.WinUsb_QueryPipe(wp, 0, 1,
                    out WINUSB_PIPE_INFORMATION read);

                uint timeout = 5000;
                byte raw = 1;

                // Stall auto-clear on the read pipe takes a one-byte value of 1, while the write
                // pipe timeout is a 4-byte uint of 5000 milliseconds; neither return value is
                // checked.
                _ = PInvoke.WinUsb_SetPipePolicy(wp, read.PipeId, AutoClearStallPolicy, /*PipePolicyValueType*/sizeof(byte), &raw);
                _ = PInvoke.WinUsb_SetPipePolicy(wp, write.PipeId, PipeTransferTimeoutPolicy, /*PipePolicyValueType*/sizeof(uint), &timeout);

                PInvoke.WinUsb_FlushPipe(wp, write.PipeId);
                PInvoke.WinUsb_FlushPipe(wp, read.PipeId);
               
                // Set only after initialization and flushing, which releases WaitForOpen waiters.
                IsOpen = true;
            }
        }
        catch (Exception ex)
        {
            // Any failure after the retries disposes the file handle and rethrows the original
            // exception.
            _usbFileHandle.Dispose();
            throw;
        }
    }

    /// <summary>
    /// Blocking WinUsb_ReadPipe with no OVERLAPPED structure, so the returned task is already
    /// complete and carries the byte count read. offset must index into buffer, and offset plus
    /// count must not pass its end.
    /// </summary>
    public unsafe Task<int> ReadAsync(byte[] buffer, int offset, int count, CancellationToken cancellationToken)
    {
        uint dwNumBytesRead = 0u;
        fixed (byte* p = &buffer[offset])
        {
            if (!PInvoke.WinUsb_ReadPipe(_deviceHandle.GetPointer().ToPointer(), EpReadIndex, p, (uint)count, &dwNumBytesRead, null))
            {
                GetLastError().ThrowIfFailed();
            }
        }
        return Task.FromResult<int>((int)dwNumBytesRead);
    }

    public Task WaitForOpen(CancellationToken token)
    {
        return OpenEvent.WaitAsync(token);
    }

    public Task WriteToBuffer(byte[] writeBuffer, int bytesToWrite, int startWriteIdx = 0)
    {
        return WriteToBuffer(writeBuffer, bytesToWrite, CancellationToken.None, startWriteIdx);
    }
    /// <summary>
    /// Blocking write of bytesToWrite bytes starting at startWriteIdx; the count actually written
    /// is not passed back to the caller.
    /// </summary>
    public unsafe Task WriteToBuffer(byte[] writeBuffer, int bytesToWrite, CancellationToken token, int startWriteIdx = 0)
    {
        uint num = 0u;
        fixed (byte* bufferToSend = &writeBuffer[startWriteIdx])
        {
            if (!PInvoke.WinUsb_WritePipe(_deviceHandle.GetPointer().ToPointer(), EpWriteIndex, bufferToSend, (uint)bytesToWrite, &num, null))
            {
                GetLastError().ThrowIfFailed();
            }
        }

        return Task.CompletedTask;
    }
    /// <summary>
    /// Closes the connection and swallows any exception, so disposal does not throw.
    /// </summary>
    public async ValueTask DisposeAsync()
    {
        try
        {
            await CloseConnection().ConfigureAwait(false);
        }
        catch (Exception ex)
        {

        }
    }
}
