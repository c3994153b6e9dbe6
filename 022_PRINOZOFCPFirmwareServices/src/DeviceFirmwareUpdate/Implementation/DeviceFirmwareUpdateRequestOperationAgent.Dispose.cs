using PRINOZO.FCP.Programmers.Connection;

namespace PRINOZO.FCP.FirmwareServices.DeviceFirmwareUpdate.Implementation
{
    /// <summary>
    /// The agent's missing half: disposal detaches the event handlers the constructor attached and
    /// wakes a pending wait, which then throws ObjectDisposedException.
    /// </summary>
    public partial class DeviceFirmwareUpdateRequestOperationAgent
    {
        protected virtual void Dispose(bool disposing)
        {
            if (_disposed || !disposing)
            {
                return;
            }

            _eventNotifier.PiccoloEventReceived -= DeviceFirmwareUpdateStatusChangedHandler;
            if (_deviceConnection is IBleDeviceConnection bleDeviceConnection)
            {
                bleDeviceConnection.Disconnected -= BleDeviceDisconnected;
            }

            using (_operationLockAndConditionVariable.Enter())
            {
                _disposed = true;
                _operationLockAndConditionVariable.PulseAll();
            }
        }
    }
}
