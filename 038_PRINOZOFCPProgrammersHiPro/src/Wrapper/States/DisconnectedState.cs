/*
 * Starting state of every wrapper and the state it returns to after logout. LockAndLogin locks the
 * COM port, sets USB settings, logs in and reads the device type, then switches to ConnectedState.
 * The other operations connect first and then repeat the call on the new state. A Read here
 * therefore runs through ConnectedState and on to IicInitializedState.
 */
using PRINOZO.Common.ComponentFramework.Data;

namespace PRINOZO.FCP.Programmers.HiPro.Wrapper.States
{
    /// <summary>
    /// Battery voltage is not overridden, so it throws InvalidOperationException until the wrapper
    /// is connected.
    /// </summary>
    [System.Diagnostics.CodeAnalysis.SuppressMessage("Design", "CA1031:Do not catch general exception types", Justification = "Must catch everything in order to unlock the device.")]
    internal class DisconnectedState : HiProWrapperState
    {
        public DisconnectedState()
        {
        }

        public DisconnectedState(HiProWrapper context)
            : base(context)
        {
        }

        public override void LockAndLogin(int ownerID)
        {
            if (!HiProApi.LockComPort())
            {
                throw CreateHiProException("Could not acquire lock.");
            }

            // Undo runs from the inside out. A failure after login logs out in the inner catch,
            // then the outer catch unlocks the port, and the original exception is rethrown.
            try
            {
                if (!HiProApi.SetUsbSettings(true, false, false))
                {
                    throw CreateHiProException("Could not set USB settings.");
                }

                if (!HiProApi.Login(ownerID))
                {
                    throw CreateHiProException("Could not login.");
                }

                try
                {
                    CheckForHighSpeedSupport();
                    SetState<ConnectedState>();
                }
                catch
                {
                    HiProApi.Logout();
                    throw;
                }
            }
            catch
            {
                HiProApi.UnLockComPort();
                throw;
            }
        }

        /// <summary>
        /// A no-op, so disposing a wrapper that never connected still succeeds.
        /// </summary>
        public override void UnlockAndLogout()
        {
            // Already logged out, so do nothing
        }

        public override void SelectChannel(Side channel)
        {
            LockAndLogin();
            Context.State.SelectChannel(channel);
        }

        public override HiProVersion GetVersion()
        {
            LockAndLogin();
            return Context.State.GetVersion();
        }

        public override bool IsDeviceAttached(Side channel)
        {
            LockAndLogin();
            return Context.State.IsDeviceAttached(channel);
        }

        public override void Initialize()
        {
            LockAndLogin();
            Context.State.Initialize();
        }

        public override byte[] Read(int length, Side channel, byte i2cAddress = HiProWrapper.DefaultI2cAddress)
        {
            LockAndLogin();
            return Context.State.Read(length, channel, i2cAddress);
        }

        public override void Write(byte[] data, Side channel, int offset, int length, byte i2cAddress = HiProWrapper.DefaultI2cAddress)
        {
            LockAndLogin();
            Context.State.Write(data, channel, offset, length, i2cAddress);
        }

        private void CheckForHighSpeedSupport()
        {
            var isHighSpeedDevice = false;
            if (!HiProApi.GetDeviceType(ref isHighSpeedDevice))
            {
                throw CreateHiProException("Failed checking device type");
            }
            // Stored on the wrapper, where it gates AllowHighSpeed, the high speed sequence in
            // Initialize and the timing set in ConnectedState.
            Context.SupportsHighSpeed = isHighSpeedDevice;
        }
    }
}
