/*
 * Models the programmer once its COM port is locked and logged in. Calls come from HiProWrapper
 * through its State property. Initialize applies the interface settings, records the numbered
 * command sequences and moves the wrapper to IicInitializedState. Read and Write run Initialize
 * first and then pass the call on to the new state. UnlockAndLogout returns the wrapper to
 * DisconnectedState. API failures become HiProExceptions carrying the API's last error code,
 * except for battery voltage, which throws InvalidOperationException.
 */
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Common.ComponentFramework.Utils;
using System;
using System.Text;

namespace PRINOZO.FCP.Programmers.HiPro.Wrapper.States
{
    internal class ConnectedState : DataWritingState
    {
        private readonly IRetryService _retry;

        /// <summary>
        /// Mirrors the wrapper's SupportsHighSpeed, which DisconnectedState sets from the device
        /// type at login.
        /// </summary>
        internal bool UseActivePullup => Context.SupportsHighSpeed;

        /// <summary>
        /// SetState&lt;ConnectedState&gt;() uses this parameterless form and assigns Context after
        /// construction. In every constructor a null retry service falls back to
        /// RetryService.Common.
        /// </summary>
        public ConnectedState()
            : this(RetryService.Common)
        {
            _retry = RetryService.Common;
        }

        public ConnectedState(IRetryService retry)
        {
            _retry = retry ?? RetryService.Common;
        }

        protected ConnectedState(HiProWrapper context, Bitstream bitstreamOverride, IRetryService retry = null)
            : base(context, bitstreamOverride)
        {
            _retry = retry ?? RetryService.Common;
        }

        public ConnectedState(HiProWrapper context, IRetryService retry = null)
            : base(context)
        {
            _retry = retry ?? RetryService.Common;
        }

        /// <summary>
        /// Logs out before unlocking, the reverse of DisconnectedState.LockAndLogin. Only a thrown
        /// exception becomes a HiProException, not a false return. The state changes only after
        /// both calls return.
        /// </summary>
        public override void UnlockAndLogout()
        {
            try
            {
                HiProApi.Logout();
            }
            catch
            {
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

            SetState<DisconnectedState>();
        }

        /// <summary>
        /// Skips the API when the channel is already active; ActiveChannel changes only after
        /// SetSelectedHI succeeds, so a failure keeps the old value.
        /// </summary>
        public override void SelectChannel(Side channel)
        {
            if (Context.ActiveChannel == channel)
            {
                return;
            }

            if (!HiProApi.SetSelectedHI(channel))
            {
                throw CreateHiProException("Failed selecting the channel");
            }

            Context.ActiveChannel = channel;
        }

        /// <summary>
        /// A false return from any of the three queries throws before any version is built.
        /// </summary>
        public override HiProVersion GetVersion()
        {
            StringBuilder systemId = new StringBuilder(21);
            var monitorVersion = new StringBuilder(5);
            var version = new StringBuilder(5);
            var serialNumber = new StringBuilder(6);
            var dllVersion = new StringBuilder(21);
            var comSpecBuffer = new StringBuilder(30);

            if (!HiProApi.GetSystemID(systemId, monitorVersion, version, serialNumber, dllVersion))
            {
                throw CreateHiProException("Error getting programmer version");
            }

            if (!HiProApi.GetComSettings(comSpecBuffer))
            {
                throw CreateHiProException("Error getting Com Port");
            }

            bool isUsb = false;

            if (!HiProApi.GetUsbSettings(ref isUsb))
            {
                throw CreateHiProException("Error getting USB information.");
            }

            // Strips outer braces and keeps the text before the first comma, so "{COM3,19200}"
            // gives "COM3"; text with no comma is kept whole.
            string comPort = comSpecBuffer.ToString().Trim(new[] { '{', '}' }).Split(new[] { ',' })[0];

            return new HiProVersion
            {
                Name = systemId.ToString().Trim(),
                MonitorVersion = monitorVersion.ToString(),
                Version = version.ToString(),
                SerialNumber = serialNumber.ToString(),
                DllVersion = dllVersion.ToString(),
                SupportsHighSpeed = Context.SupportsHighSpeed,
                ComPort = comPort,
                IsUsb = isUsb
            };
        }

        /// <summary>
        /// Runs sequence 2, which Initialize records, and then polls the input lines. IO is
        /// switched off in the finally block whether a device was seen, none was, or a call threw.
        /// </summary>
        public override bool IsDeviceAttached(Side channel)
        {
            var interval = TimeSpan.FromMilliseconds(50);

            SelectChannel(channel);

            if (!HiProApi.ExecuteCommandSequence(HARDWARE_PULLUP_DETECTOR_SEQUENCE))
            {
                throw CreateHiProException("Failed to execute hardware pullup detector sequence");
            }

            bool detected = false;

            try
            {
                // Retries every 50 ms, up to ten attempts, until bit 0 of the input lines is set.
                detected = _retry.Attempt(IsADeviceDetectedOnInputDataLines, 10, interval, success: true).Success;
            }
            catch (TimeoutException)
            {
                // No attempt saw the line set, so no device is attached.
            }
            finally
            {
                HiProApi.SetEnableIO(false);
            }

            return detected;
        }

        private bool IsADeviceDetectedOnInputDataLines()
        {
            byte inDataLines;
            // True only if the read succeeds and bit 0 is set: 0x05 gives true, 0x04 gives false.
            if (HiProApi.GetInputDataLines(out inDataLines) && (inDataLines & 0x01) == 0x01)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// The || chain stops at the first false and throws. The Learn methods throw their own
        /// exceptions instead of returning false. The high speed sequence is recorded only for a
        /// high speed device. The wrapper reaches IicInitializedState only if every step passes.
        /// </summary>
        public override void Initialize()
        {
            SelectChannel(Side.Right);

            if (!HiProApi.SetHiProUserId("SSI001") ||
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
                (Context.SupportsHighSpeed && !LearnHighSpeedI2CInitSequence()))
            {
                throw CreateHiProException("Failed to initialize");
            }

            SetState<IicInitializedState>();
        }

        public override void LockAndLogin(int ownerID)
        {
            // Already logged in, so do nothing
        }

        /// <summary>
        /// Initialize replaces Context.State, so the read goes to the new state; if Initialize
        /// throws, the state stays connected. Write below works the same way.
        /// </summary>
        public override byte[] Read(int length, Side channel, byte i2cAddress = HiProWrapper.DefaultI2cAddress)
        {
            Initialize();
            return Context.State.Read(length, channel, i2cAddress);
        }

        public override void Write(byte[] data, Side channel, int offset, int length, byte i2cAddress = HiProWrapper.DefaultI2cAddress)
        {
            Initialize();
            Context.State.Write(data, channel, offset, length, i2cAddress);
        }

        /// <summary>
        /// Returns true without any API call unless the device supports high speed and high speed
        /// is allowed. AllowHighSpeed already requires SupportsHighSpeed.
        /// </summary>
        protected bool EnableHighSpeed()
        {
            return !Context.SupportsHighSpeed || !Context.AllowHighSpeed || HiProApi.SetHighSpeedTimingSpec(HiProWrapper.HighSpeedTimingParameter, false);
        }

        private bool LearnLegacyI2CInitSequence()
        {
            // The calls between LearnCommandSequence and EndCommandSequence are recorded under
            // sequence 1. The high speed sequence differs only in the middle argument of the two
            // output specifications.
            if (!HiProApi.LearnCommandSequence(LEGACY_I2C_INIT_SEQUENCE) ||
                !HiProApi.SetOutput4Specification(0, 0x04, 0x02) ||
                !HiProApi.SetOutput3Specification(0, 0x04, 0x02) ||
                !HiProApi.SetOutputDataLines(0x07) ||
                !HiProApi.SetEnableIO(true) ||
                !HiProApi.EndCommandSequence())
            {
                throw CreateHiProException("Failed to execute init Legacy IIC Init Sequence");
            }

            return true;
        }

        private bool LearnHighSpeedI2CInitSequence()
        {
            if (!HiProApi.LearnCommandSequence(HIGH_SPEED_I2C_INIT_SEQUENCE) ||
                !HiProApi.SetOutput4Specification(0, 0x08, 0x02) ||
                !HiProApi.SetOutput3Specification(0, 0x08, 0x02) ||
                !HiProApi.SetOutputDataLines(0x07) ||
                !HiProApi.SetEnableIO(true) ||
                !HiProApi.EndCommandSequence())
            {
                throw CreateHiProException("Failed to execute init High Speed IIC Init Sequence");
            }

            return true;
        }

        private bool LearnHardwarePullupDetectorSequence()
        {
            // This is the sequence that IsDeviceAttached replays through ExecuteCommandSequence.
            if (!HiProApi.LearnCommandSequence(HARDWARE_PULLUP_DETECTOR_SEQUENCE) ||
                !HiProApi.SetOutput4Specification(0, 0x04, 0x04) ||
                !HiProApi.SetTimeDelay(0x1388) ||
                !HiProApi.SetEnableIO(true) ||
                !HiProApi.SetOutputDataLines(0x03) ||
                !HiProApi.SetOutputDataLines(0x07) ||
                !HiProApi.EndCommandSequence())
            {
                throw CreateHiProException("Failed to execute init sequence 2");
            }
            return true;
        }

        private bool LearnI2CClockDetectSequence()
        {
            if (!SetTimingComSpec() ||
                !HiProApi.LearnCommandSequence(I2C_CLOCK_DETECT_SEQUENCE) ||
                !HiProApi.SetEnableIO(true) ||
                !HiProApi.StartDataInput(0x1) ||
                !HiProApi.EndCommandSequence())
            {
                throw CreateHiProException("Failed to execute init sequence 3");
            }
            return true;
        }

        /// <summary>
        /// Falls back to input timing alone when the device lacks high speed or either high speed
        /// step fails. This means input timing can be requested twice.
        /// </summary>
        private bool SetTimingComSpec()
        {
            if (Context.SupportsHighSpeed && HiProApi.SetInputTimingComSpec(1, true, false, 60, 60, 1, 10) && HiProApi.SetHighSpeedTimingSpec(HiProWrapper.HighSpeedTimingParameter, true))
            {
                return true;
            }
            return HiProApi.SetInputTimingComSpec(1, true, false, 60, 60, 1, 10);
        }

        /// <summary>
        /// The API takes a disable switch, so the flag is inverted; a false return throws
        /// InvalidOperationException rather than a HiProException.
        /// </summary>
        public override void EnableBatteryVoltage(bool enable)
        {
            if (!HiProApi.SetDisableVbat(!enable))
            {
                throw new InvalidOperationException("This version of HiPro does not support enabling/disabling battery voltage");
            }
        }
    }
}
