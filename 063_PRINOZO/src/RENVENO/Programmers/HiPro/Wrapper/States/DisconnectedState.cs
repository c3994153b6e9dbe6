/*
 * Handles a wrapper that holds no port lock and no login. LockAndLogin locks the COM port, applies
 * USB settings, logs in, records high-speed support and switches to ConnectedState, undoing the
 * login and the lock if a later step fails. Each other operation logs in first and re-dispatches
 * to whatever state Context.State then holds, so callers need no separate connect step;
 * UnlockAndLogout does nothing.
 */
using PRINOZO.Common.ComponentFramework.Data;

namespace PRINOZO.RENVENO.Programmers.HiPro.Wrapper.States
{
    internal class DisconnectedState : HiProWrapperState
    {
        #region Properties

        public DisconnectedState()
        {
        }

        public DisconnectedState(HiProWrapper context) : base(context)
        {
        }
        #endregion

        #region Functions

        public override void LockAndLogin(int ownerID)
        {
            if(!HiProApi.LockComPort())
                throw CreateHiProException("Could not acquire lock.");

            try
            {
                if(!HiProApi.SetUsbSettings(true, false, false))
                    throw CreateHiProException("Could not set USB settings.");

                if(!HiProApi.Login(ownerID))
                    throw CreateHiProException("Could not login.");

                try
                {
                    CheckForHighSpeedSupport();
                    SetState<ConnectedState>();
                }
                catch
                {
                    // Logout undoes only failures after login; the outer catch then unlocks the
                    // port for any failure after locking.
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

        public override void UnlockAndLogout()
        {
            // Do nothing
        }

        public override void SelectChannel(Side channel)
        {
            // After login, Context.State is no longer this object, so the call reaches the state
            // the login set.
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
            var deviceType = false;
            if (!HiProApi.GetDeviceType(ref deviceType))
                throw CreateHiProException("Failed checking device type");
            // The flag from GetDeviceType is taken as high-speed support, which ConnectedState and
            // AllowHighSpeed both read.
            Context.SupportsHighSpeed = deviceType;
        }
        #endregion
    }
}
