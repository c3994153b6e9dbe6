using PRINOZO.Common.ComponentFramework.Data;
using System;
using System.Globalization;

namespace PRINOZO.FCP.Programmers.HiPro.Wrapper.States
{
    internal abstract class HiProWrapperState
    {
        #region Sequence Constants

        /// <summary>
        /// Sequence 1 (Legacy I2C bus initialization for devices prior to the DDHA)
        /// </summary>
        internal const byte LEGACY_I2C_INIT_SEQUENCE = 1;

        /// <summary>
        /// Sequence 2 (Hardware pullup detector)
        /// </summary>
        internal const byte HARDWARE_PULLUP_DETECTOR_SEQUENCE = 2;

        /// <summary>
        /// Sequence 3 (I2C Clock detect)
        /// </summary>
        internal const byte I2C_CLOCK_DETECT_SEQUENCE = 3;

        /// <summary>
        /// Sequence 4 (High speed device I2C bus initialize sequence)
        /// </summary>
        internal const byte HIGH_SPEED_I2C_INIT_SEQUENCE = 4;

        #endregion

        /// <summary>
        /// Chooses the init sequence: sequence 4 only when the device supports high speed and it is
        /// allowed, otherwise sequence 1.
        /// </summary>
        protected byte I2CInitSequenceId => Context.SupportsHighSpeed && Context.AllowHighSpeed
            ? HIGH_SPEED_I2C_INIT_SEQUENCE
            : LEGACY_I2C_INIT_SEQUENCE;

        protected HiProWrapper Context { get; private set; }

        protected IHiProApi HiProApi => Context.HiProApi;

        protected HiProWrapperState(HiProWrapper context)
        {
            Context = context;
        }

        /// <summary>
        /// Used by SetState through the new() constraint; the context is assigned immediately
        /// afterwards.
        /// </summary>
        protected HiProWrapperState()
        {
        }

        protected void SetState<T>()
            where T : HiProWrapperState, new()
        {
            // The new state takes the current context; the old state object is simply dropped.
            var state = new T { Context = Context };
            Context.State = state;
        }

        #region Shared Methods

        #region Error Handling

        /// <summary>
        /// Creates the <see cref="HiProException" />.
        /// </summary>
        /// <param name="format">The format.</param>
        /// <param name="args">The arguments.</param>
        /// <returns>A <see cref="HiProException"/>.</returns>
        protected HiProException CreateHiProException(string format, params object[] args)
        {
            return Context.CreateHiProException(format, args);
        }

        /// <summary>
        /// Creates the hi pro exception.
        /// </summary>
        /// <param name="message">The message.</param>
        /// <param name="internalException">The inner exception.</param>
        /// <returns>A <see cref="HiProException"/> instance.</returns>
        protected HiProException CreateHiProException(FormattableString message, Exception internalException)
        {
            return Context.CreateHiProException(message, internalException);
        }

        protected InvalidOperationException CreateStateInvalidOperationException()
        {
            return new InvalidOperationException(
                string.Format(CultureInfo.InvariantCulture, "Cannot perform that action in the current state.  State: {0}",
                    GetType().Name));
        }

        #endregion

        #endregion

        #region Public Virtual Methods

        /// <summary>
        /// Connects and logs in to the programmer.
        /// </summary>
        public virtual void LockAndLogin()
        {
            // Uses the owner id given when the wrapper was created.
            LockAndLogin(Context.OwnerId);
        }

        /// <summary>
        /// Connects and logs in to the programmer.
        /// </summary>
        public virtual void LockAndLogin(int ownerID)
        {
            // Base members all throw; each state overrides only the operations it allows.
            throw CreateStateInvalidOperationException();
        }

        /// <summary>
        /// Disconnects and logs out of the programmer.
        /// </summary>
        public virtual void UnlockAndLogout()
        {
            throw CreateStateInvalidOperationException();
        }

        /// <summary>
        /// Selects the active channel for the programmer.
        /// </summary>
        /// <param name="channel">The channel.</param>
        /// <exception cref="HiProException">A PRINOZO.FCP.Programmers.HiPro.Wrapper error occurred.</exception>
        public virtual void SelectChannel(Side channel)
        {
            throw CreateStateInvalidOperationException();
        }

        /// <summary>
        /// Gets the version of the hardware.
        /// </summary>
        public virtual HiProVersion GetVersion()
        {
            throw CreateStateInvalidOperationException();
        }

        /// <summary>
        /// Discovers whether any hardware (AID or HiPro) is attached.
        /// </summary>
        /// <param name="channel">The channel to select.</param>
        public virtual bool IsDeviceAttached(Side channel)
        {
            throw CreateStateInvalidOperationException();
        }

        /// <summary>
        /// Initializes the hearing aid interface for the selected channel.
        /// </summary>
        /// <exception cref="HiProException">A PRINOZO.FCP.Programmers.HiPro.Wrapper error occurred.</exception>
        public virtual void Initialize()
        {
            throw CreateStateInvalidOperationException();
        }

        /// <summary>
        /// Reads the specified data.
        /// </summary>
        /// <param name="length">The length.</param>
        /// <param name="channel">The channel.</param>
        /// <param name="i2cAddress">The I2C address.</param>
        /// <returns>The data read from the hardware.</returns>
        public virtual byte[] Read(int length, Side channel, byte i2cAddress = HiProWrapper.DefaultI2cAddress)
        {
            throw CreateStateInvalidOperationException();
        }

        /// <summary>
        /// Writes the specified data.
        /// </summary>
        /// <param name="data">The data.</param>
        /// <param name="channel">The channel.</param>
        /// <param name="offset">The offset.</param>
        /// <param name="length">The length.</param>
        /// <param name="i2cAddress">The I2C address.</param>
        /// <exception cref="HiProException">A PRINOZO.FCP.Programmers.HiPro.Wrapper error occurred.</exception>
        public virtual void Write(byte[] data, Side channel, int offset, int length, byte i2cAddress = HiProWrapper.DefaultI2cAddress)
        {
            throw CreateStateInvalidOperationException();
        }

        /// <summary>
        /// Enables or disables the battery voltage.
        /// </summary>
        /// <param name="enable">True to enable voltage, false to not.</param>
        public virtual void EnableBatteryVoltage(bool enable)
        {
            throw CreateStateInvalidOperationException();
        }

        #endregion
    }
}
