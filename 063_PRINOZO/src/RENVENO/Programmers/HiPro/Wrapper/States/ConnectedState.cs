/*
 * Carries out programmer operations once the port is locked and the user is logged in: channel
 * selection, version and COM details, device-attach detection, battery voltage and logout.
 * Initialize configures the interface, learns command sequences 1 to 3, plus 4 when high speed is
 * supported, and switches the wrapper to IicInitializedState. IsDeviceAttached later executes
 * sequence 2. Read and Write run Initialize first and forward to that new state. UnlockAndLogout
 * returns the wrapper to DisconnectedState.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Text;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Common.ComponentFramework.Utils;

namespace PRINOZO.RENVENO.Programmers.HiPro.Wrapper.States
{
    internal class ConnectedState : DataWritingState
    {
        /// <summary>
        /// Retry policy IsDeviceAttached uses to poll the input lines; it is RetryService.Common
        /// whenever none is given.
        /// </summary>
        private readonly IRetryService _retry;

        public ConnectedState() : this(RetryService.Common)
        {
            _retry = RetryService.Common;
        }

        public ConnectedState(IRetryService retry)
        {
            _retry = retry ?? RetryService.Common;
        }

        protected ConnectedState(HiProWrapper context, Bitstream bitstreamOverride, IRetryService retry = null) : base(context, bitstreamOverride)
        {
            _retry = retry ?? RetryService.Common;
        }

        #region Properties

        /// <summary>
        /// Mirrors the high-speed support recorded at login.
        /// </summary>
        internal bool UseActivePullup => Context.SupportsHighSpeed;

        #endregion

        #region Functions

        public ConnectedState(HiProWrapper context, IRetryService retry = null) : base(context)
        {
            _retry = retry ?? RetryService.Common;
        }

        public override void UnlockAndLogout()
        {
            try
            {
                HiProApi.Logout();
            }
            catch
            {
                // Throwing here skips the port unlock and the switch to DisconnectedState, so the
                // wrapper stays in this state.
                throw CreateHiProException("Failed to logout");
            }

            try
            {
                HiProApi.UnLockComPort();
            }
            catch
            {
                throw CreateHiProException("Failed to unlock COM port");
            }

            // Reached only when both logout and unlock succeeded.
            SetState<DisconnectedState>();
        }

        public override void SelectChannel(Side channel)
        {
            // The API call is skipped when the channel is already active. ActiveChannel changes
            // only after SetSelectedHI succeeds, so a failure leaves the previous channel
            // recorded.
            if(Context.ActiveChannel == channel)
                return;

            if(!HiProApi.SetSelectedHI(channel))
                throw CreateHiProException("Failed selecting the channel");

            Context.ActiveChannel = channel;
        }

        public override HiProVersion GetVersion()
        {
            var name = new StringBuilder(21);
            var monitorVersion = new StringBuilder(5);
            var version = new StringBuilder(5);
            var serialNumber = new StringBuilder(6);
            var dllVersion = new StringBuilder(21);

            if(!HiProApi.GetSystemID(name, monitorVersion, version, serialNumber, dllVersion))
                throw CreateHiProException("Error getting programmer version");

            var comPort = new StringBuilder(30);

            if(!HiProApi.GetComSettings(comPort))
                throw CreateHiProException("Error getting Com Port");

            var isUsb = new bool();
            if (!HiProApi.GetUsbSettings(ref isUsb))
                throw CreateHiProException("Error getting USB information.");

            // Strips braces and keeps the first comma-separated field, so a settings string such
            // as "{COM3,19200}" yields "COM3".
            var com = comPort.ToString().Trim(new char[] { '{', '}' }).Split(new char[] { ',' })[0];

            return new HiProVersion
            {
                Name = name.ToString().Trim(),
                MonitorVersion = monitorVersion.ToString(),
                Version = version.ToString(),
                SerialNumber = serialNumber.ToString(),
                DllVersion = dllVersion.ToString(),
                SupportsHighSpeed = Context.SupportsHighSpeed,
                ComPort = com,
                IsUsb = isUsb
            };
        }

        public override bool IsDeviceAttached(Side channel)
        {
            // Wait the retry service uses between the ten polls of the input lines.
            var interval = TimeSpan.FromMilliseconds(50);
            SelectChannel(channel);

            // Sequence 2 is the one LearnHardwarePullupDetectorSequence set up during Initialize.
            if(!HiProApi.ExecuteCommandSequence(2))
                throw CreateHiProException("Failed to execute hardware pullup detector sequence");

            bool detected = false;
            try
            {
                // Up to ten attempts; when none sees bit 0 set, no device is attached.
                detected = _retry.Attempt(IsADeviceDetectedOnInputDataLines, 10, interval).Success;
            }
            catch (TimeoutException)
            {
            }
            finally
            {
                // IO is disabled after detection whether it succeeded, failed, threw or timed out.
                this.HiProApi.SetEnableIO(false);
            }

            return detected;
        }

        private bool IsADeviceDetectedOnInputDataLines()
        {
            byte bits;

            // A failed read of the lines counts as no device, so the retry service polls again.
            return HiProApi.GetInputDataLines(out bits) && ((bits & 0x01) == 0x01);
        }

        public override void Initialize()
        {
            // The || chain stops at the first call that returns false. The Learn methods throw
            // their own HiProException instead, and sequence 4 is learned only when high speed is
            // supported.
            SelectChannel(Side.SideA);

            // Initialize protocol
            if(!HiProApi.SetHiProUserId("SSI001") ||
               !HiProApi.SetHIInterfaceToDefault() ||
               !HiProApi.SetEnable50mAbat(true) ||
               !HiProApi.SetEnableIO(true) ||
               !HiProApi.AllocateOutputBuffer(5600) ||
               !HiProApi.SetInputThresholdVoltage(106) ||
               !HiProApi.SetIICComSpec(0, 0, 2, 128) ||
               !EnableHighSpeed() ||
               !LearnLegacyI2CInitSequence() ||
               !LearnHardwarePullupDetectorSequence() ||
               !LearnI2CClockDetectSequence() ||
               Context.SupportsHighSpeed && !LearnHighSpeedI2CInitSequence())
                throw CreateHiProException("Failed to initialize");
            // From now on Read and Write go to IicInitializedState, no longer through this class's
            // Initialize-first path.
            SetState<IicInitializedState>();
        }

        /// <summary>
        /// Already logged in, so a repeated login request changes nothing.
        /// </summary>
        public override void LockAndLogin(int ownerID)
        {
            // Do nothing
        }

        public override byte[] Read(int length, Side channel, byte i2cAddress = 0x40)
        {
            // Initialize replaces Context.State, so the read is done by the IicInitializedState it
            // set, not by this object.
            Initialize();
            return Context.State.Read(length, channel, i2cAddress);
        }

        public override void Write(byte[] data, Side channel, int offset, int length, byte i2cAddress = 0x40)
        {
            Initialize();
            Context.State.Write(data, channel, offset, length, i2cAddress);
        }

        protected bool EnableHighSpeed()
        {
            // Returns success without any API call when high speed is unsupported or not allowed,
            // so Initialize goes on with standard timing.
            if (!Context.SupportsHighSpeed || !Context.AllowHighSpeed)
                return true;
            return HiProApi.SetHighSpeedTimingSpec((ushort)HiProWrapper.HighSpeedTimingParameter, false);
        }

        private bool LearnLegacyI2CInitSequence()
        {
            // Any failing call throws instead of returning false, so the only value Initialize
            // ever sees from this method is true.
            if(  !HiProApi.LearnCommandSequence(1) ||
                 !HiProApi.SetOutput4Specification(0, 4, 2) ||
                 !HiProApi.SetOutput3Specification(0, 4, 2) ||
                 !HiProApi.SetOutputDataLines(0x07) ||
                 !HiProApi.SetEnableIO(true) ||
                 !HiProApi.EndCommandSequence())
                throw CreateHiProException("Failed to execute init Legacy IIC Init Sequence");

            return true;
        }

        private bool LearnHighSpeedI2CInitSequence()
        {
            // Same steps as sequence 1 but under number 4, with 8 instead of 4 as the second
            // output-specification argument.
            if (!HiProApi.LearnCommandSequence(4) ||
                  !HiProApi.SetOutput4Specification(0, 8, 2) ||
                  !HiProApi.SetOutput3Specification(0, 8, 2) ||
                  !HiProApi.SetOutputDataLines(0x07) || !HiProApi.SetEnableIO(true) ||
                  !HiProApi.EndCommandSequence())
                throw CreateHiProException("Failed to execute init High Speed IIC Init Sequence");
            return true;
        }

        private bool LearnHardwarePullupDetectorSequence()
        {
            // Teaches sequence 2, which IsDeviceAttached executes before polling the input lines.
            if(!HiProApi.LearnCommandSequence(2) ||
               !HiProApi.SetOutput4Specification(0, 4, 4) ||
               !HiProApi.SetTimeDelay(5000) ||
               !HiProApi.SetEnableIO(true) ||
               !HiProApi.SetOutputDataLines(0x3) ||
               !HiProApi.SetOutputDataLines(0x7) ||
               !HiProApi.EndCommandSequence())
                throw CreateHiProException("Failed to execute init sequence 2");

            return true;
        }

        private bool LearnI2CClockDetectSequence()
        {
            // Timing is set before sequence 3 is learned, and a false from SetTimingComSpec throws
            // the same sequence-3 error.
            if (!SetTimingComSpec() ||
                !HiProApi.LearnCommandSequence(3) ||
                !HiProApi.SetEnableIO(true) ||
                !HiProApi.StartDataInput(0x01) ||
                !HiProApi.EndCommandSequence())
                throw CreateHiProException("Failed to execute init sequence 3");

            return true;
        }

        private bool SetTimingComSpec()
        {
            // With high-speed support, the input timing and the high-speed timing are both tried.
            // If either fails, the input timing is set again on its own and that result decides.
            if (Context.SupportsHighSpeed)
            {
                if (HiProApi.SetInputTimingComSpec(1, true, false, 60, 60, 1, 10) &&
                    HiProApi.SetHighSpeedTimingSpec((ushort)HiProWrapper.HighSpeedTimingParameter, true))
                    return true;
            }
            return HiProApi.SetInputTimingComSpec(1, true, false, 60, 60, 1, 10);
        }

        public override void EnableBatteryVoltage(bool enable)
        {
            // The API call disables rather than enables, hence the negation. Failure raises
            // InvalidOperationException, not HiProException.
            if(!HiProApi.SetDisableVbat(!enable))
                throw new InvalidOperationException("This version of HiPro does not support enabling/disabling battery voltage");
        }

        #endregion
    }
}
