/*
 * Gives callers one shared object for driving USB programmer devices. Login opens a device by its
 * path, runs the login and max-message-size commands, and registers the device under the handle
 * that the device returns. Later calls pass that handle to reach the I2C, power, EEPROM, LED and
 * firmware commands. Calls that take a device path reuse the programmer registered for that path,
 * or open a temporary one and dispose it before returning. One mutex, taken by each device
 * operation and released in its finally block, serialises access to the registry and the devices.
 * Most failures are logged and rethrown as ProgrammerException, with the original exception kept
 * as the inner one.
 */
using PRINOZO.FCP.Programmers.Speedport.Exceptions;
using PRINOZO.FCP.ProgrammerSDK.Speedport.Interfaces;
using PRINOZO.FCP.ProgrammerSDK.Speedport.Misc;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Threading;
using Enums = PRINOZO.FCP.ProgrammerSDK.Speedport.Enums;
using Logs = PRINOZO.FCP.ProgrammerSDK.Speedport.Logging;
using ProgrammerExceptions = PRINOZO.FCP.Programmers.Speedport.Exceptions;
using ThreadSafe = PRINOZO.Common.Extensions.System.ThreadSafe;
using UsbProgrammers = PRINOZO.FCP.ProgrammerSDK.Speedport.Interop;

namespace PRINOZO.FCP.ProgrammerSDK.Speedport
{
    /// <summary>
    /// Class encapsulating functionality for a USBWireless programmer.
    /// </summary>
    public sealed class SpeedPortProgrammer : ISpeedPortProgrammer, II2CProtocol, IDisposable
    {
        #region Variables

        /// <summary>
        /// Tag passed as the first argument of every log call in this class, through ClassName, so
        /// all of its entries carry the same source label.
        /// </summary>
        private const string myClassName = "SpeedPortProgrammer";

        /// <summary>
        /// Holds the chunk size that UpdateFirmwareIfOutOfDate uses to split a firmware binary into
        /// write-firmware commands.
        /// </summary>
        private static class Constants
        {
            /// <summary>
            /// The largest firmware chunk one write-firmware command carries.
            /// </summary>
            public const int MAX_FIRMWARE_SIZE = 1024;
        }

        /// <summary>
        /// One mutex for the whole singleton, created unowned in the constructor and closed by
        /// Dispose. Every device operation waits on it before touching the registry or a device and
        /// releases it in its finally block. This keeps the handle registry and each USB connection
        /// in use by one call at a time.
        /// </summary>
        private Mutex m_ThreadAccessMutex;
        /// <summary>
        /// When true, LockMutex and UnlockMutex skip the mutex entirely. Flip it only while no call
        /// holds the lock. Otherwise a call that locked with the flag false and unlocks with it
        /// true leaves the mutex owned, and the reverse case makes ReleaseMutex throw because the
        /// thread does not own it.
        /// </summary>
        private bool m_IgnoreThreadAccessMutex;
        /// <summary>
        /// Registry of logged-in programmers. It is used here through Get by login handle, Find by
        /// device path, Add when Login succeeds, and Delete when Logout, Reset or
        /// SetSerialNumberForUnitTest drops a device. A null from Get or Find is treated as "not
        /// registered".
        /// </summary>
        private USBProgrammers m_Programmers;

        #endregion

        #region Class Lifecycle

        /// <summary>
        /// Private so that the only way to get an instance is the Instance property, which gives
        /// all callers the same registry and the same mutex.
        /// </summary>
        private SpeedPortProgrammer()
        {
            // The timestamp is formatted with the invariant culture, so the log line does not vary
            // with the machine's regional settings.
            Logs.Logger.Instance.Log(ClassName, "Constructor", "SpeedPortProgrammer Created: " + DateTime.Now.ToString(CultureInfo.InvariantCulture));

            // The parameterless Mutex constructor creates an unnamed mutex that no thread owns
            // yet. Locking starts enabled because the ignore flag is false.
            m_ThreadAccessMutex = new Mutex();
            m_IgnoreThreadAccessMutex = false;

            try
            {
                // Constructing the registry is where a bitness mismatch surfaces as
                // BadImageFormatException. It is turned into an InvalidOperationException whose
                // message tells the caller to target x86, with the original kept as the inner
                // exception, so the failure leaves the Instance getter with that guidance.
                m_Programmers = new USBProgrammers();
            }
            catch (BadImageFormatException e)
            {
                throw new InvalidOperationException("The SpeedPort drivers cannot be used in a 64-bit process. Rebuild your project to target the x86 platform.", e);
            }
        }

        /// <summary>
        /// Backing field for the singleton. It stays null until Instance is first read.
        /// </summary>
        private static SpeedPortProgrammer _instance = null;

        /// <summary>
        /// Instance of this class as defined by the Singleton pattern.
        /// </summary>
        public static SpeedPortProgrammer Instance
        {
            // Hands the field by reference to LazyInit together with a factory that calls the
            // private constructor. Because that constructor is reachable only here, any
            // SpeedPortProgrammer object comes through this property.
            get { return ThreadSafe.LazyInit(ref _instance, () => new SpeedPortProgrammer()); }
        }
        #endregion

        #region Mutex Utility Methods

        /// <summary>
        /// Blocks the calling thread until it owns the mutex. Each device operation calls this as
        /// the first step inside its try block and pairs it with UnlockMutex in the finally block,
        /// so the same thread both acquires and releases the mutex.
        /// </summary>
        private void LockMutex()
        {
            if (IgnoreThreadAccessMutex == false)
            {
                ThreadAccessMutex.WaitOne();
            }
        }

        /// <summary>
        /// ReleaseMutex must run on the thread that called WaitOne, which holds because both calls
        /// sit in the same method body. The flag is read again here, so it must have the same value
        /// it had when LockMutex ran.
        /// </summary>
        private void UnlockMutex()
        {
            if (IgnoreThreadAccessMutex == false)
            {
                ThreadAccessMutex.ReleaseMutex();
            }
        }

        #endregion

        #region Attributes

        private static string ClassName
        {
            get { return myClassName; }
        }

        private Mutex ThreadAccessMutex
        {
            get { return m_ThreadAccessMutex; }
        }

        /// <summary>
        /// The setter is used only by the IgnoreThreadAccessMutex interface method. The constructor
        /// writes the field directly.
        /// </summary>
        private bool IgnoreThreadAccessMutex
        {
            get { return m_IgnoreThreadAccessMutex; }
            set { m_IgnoreThreadAccessMutex = value; }
        }

        private USBProgrammers Programmers
        {
            get { return m_Programmers; }
        }

        #endregion

        #region IDisposable Implementation

        /// <summary>
        /// Dispose of memory held by the Speed Port Programmer.
        /// </summary>
        public void Dispose()
        {
            // Only the mutex handle is closed. Registered programmers and the registry are left as
            // they are. Any later call that reaches LockMutex with locking enabled then fails on
            // the closed wait handle.
            m_ThreadAccessMutex.Close();
        }

        #endregion

        #region II2CProtocol Implementation

        /// <summary>
        /// Follows the pattern that most handle-based operations share. It locks, resolves the
        /// handle to a registered programmer, sends one command, logs, and unlocks in finally.
        /// Every exception inside the try, including the LoginHandleException thrown for an unknown
        /// handle, is caught and rethrown as a ProgrammerException, so callers see the handle error
        /// only as InnerException.
        /// </summary>
        void II2CProtocol.SetVoltage(uint loginHandle, ushort voltage)
        {
            UsbProgrammers.USBProgrammer activeProgrammer = null;

            Logs.Logger.Instance.Log(ClassName, "II2CProtocol.SetVoltage", "ENTER");
            try
            {
                // The lock is held from the lookup through the command, so a concurrent Logout or
                // Reset cannot remove or close this programmer between the two steps.
                LockMutex();

                // A handle that was never returned by Login, or was removed by Logout, Reset or
                // SetSerialNumberForUnitTest, yields null here and takes the else branch.
                activeProgrammer = Programmers.Get(loginHandle);

                if (activeProgrammer != null)
                {
                    SetVoltageCommand30.SetVoltage(activeProgrammer, voltage);
                    Logs.Logger.Instance.Log(ClassName, "II2CProtocol.SetVoltage", "Performed a set voltage command");
                }
                else
                {
                    Logs.Logger.Instance.Log(ClassName, "II2CProtocol.SetVoltage", "Unable to locate programmer: Invalid login handle -> " + loginHandle.ToString(CultureInfo.InvariantCulture));
                    // The exception carries the rejected handle, so the logged entry and the inner
                    // exception both show which value was unknown.
                    LoginHandleException exception = new LoginHandleException("Invalid login handle - Unable to locate corresponding programmer", loginHandle);
                    Logs.Logger.Instance.Log(ClassName, "II2CProtocol.SetVoltage", exception);
                    throw exception;
                }
            }
            catch (Exception e)
            {
                // The catch also receives the LoginHandleException thrown just above, so both an
                // invalid handle and a device failure reach the caller as ProgrammerException.
                ProgrammerExceptions.ProgrammerException exception = new ProgrammerExceptions.ProgrammerException("Failed to set voltage on the speed port programmer", e);
                Logs.Logger.Instance.Log(ClassName, "II2CProtocol.SetVoltage", exception);

                throw exception;
            }
            finally
            {
                UnlockMutex();
            }

            // EXIT is logged only when no exception left the method, so a missing EXIT entry in
            // the log marks a failed call.
            Logs.Logger.Instance.Log(ClassName, "II2CProtocol.SetVoltage", "EXIT");
        }

        /// <summary>
        /// A public member rather than an explicit interface implementation, so it can be called on
        /// the class itself. The password and the signed offset go to the command unchanged.
        /// Lookup, locking and wrapping work as in SetVoltage.
        /// </summary>
        public void SetVoltageCalOffset(uint loginHandle, ushort password, SByte voltageCalOffset)
        {
            Logs.Logger.Instance.Log(ClassName, "II2CProtocol.SetVoltageCalOffset", "ENTER");
            try
            {
                UsbProgrammers.USBProgrammer activeProgrammer = null;

                LockMutex();

                activeProgrammer = Programmers.Get(loginHandle);

                if (activeProgrammer != null)
                {
                    SetVoltageCalOffsetCommand.SetVoltageCalOffset(activeProgrammer, password, voltageCalOffset);
                    Logs.Logger.Instance.Log(ClassName, "II2CProtocol.SetVoltageCalOffset", "Performed a set voltage calibration offset command.");
                }
                else
                {
                    Logs.Logger.Instance.Log(ClassName, "II2CProtocol.SetVoltageCalOffset", "Unable to locate programmer: Invalid login handle -> " + loginHandle.ToString(CultureInfo.InvariantCulture));
                    LoginHandleException exception = new LoginHandleException("Invalid login handle - Unable to locate corresponding programmer", loginHandle);
                    Logs.Logger.Instance.Log(ClassName, "II2CProtocol.SetVoltageCalOffset", exception);
                    throw exception;
                }
            }
            catch (Exception e)
            {
                ProgrammerExceptions.ProgrammerException exception = new ProgrammerExceptions.ProgrammerException("Failed to set voltage on the speed port programmer", e);
                Logs.Logger.Instance.Log(ClassName, "II2CProtocol.SetVoltageCalOffset", exception);

                throw exception;
            }
            finally
            {
                UnlockMutex();
            }

            Logs.Logger.Instance.Log(ClassName, "II2CProtocol.SetVoltageCalOffset", "EXIT");
        }

        /// <summary>
        /// Returns the signed calibration offset that the device reports. The result is assigned
        /// only on the success branch. The other branch throws, so the final return is reached only
        /// with a value from the command.
        /// </summary>
        public sbyte GetVoltageCalOffset(uint loginHandle)
        {
            Logs.Logger.Instance.Log(ClassName, "II2CProtocol.GetVoltageCalOffset", "ENTER");
            sbyte result;
            try
            {
                UsbProgrammers.USBProgrammer activeProgrammer = null;

                LockMutex();

                activeProgrammer = Programmers.Get(loginHandle);

                if (activeProgrammer != null)
                {
                    result = GetVoltageCalOffsetCommand.GetVoltageCalOffset(activeProgrammer);
                    Logs.Logger.Instance.Log(ClassName, "II2CProtocol.GetVoltageCalOffset", "Performed a get voltage calibration offset command.");
                }
                else
                {
                    Logs.Logger.Instance.Log(ClassName, "II2CProtocol.GetVoltageCalOffset", "Unable to locate programmer: Invalid login handle -> " + loginHandle.ToString(CultureInfo.InvariantCulture));
                    LoginHandleException exception = new LoginHandleException("Invalid login handle - Unable to locate corresponding programmer", loginHandle);
                    Logs.Logger.Instance.Log(ClassName, "II2CProtocol.GetVoltageCalOffset", exception);
                    throw exception;
                }
            }
            catch (Exception e)
            {
                ProgrammerExceptions.ProgrammerException exception = new ProgrammerExceptions.ProgrammerException("Failed to get voltage cal offset on the speed port programmer", e);
                Logs.Logger.Instance.Log(ClassName, "II2CProtocol.GetVoltageCalOffset", exception);

                throw exception;
            }
            finally
            {
                UnlockMutex();
            }

            Logs.Logger.Instance.Log(ClassName, "II2CProtocol.GetVoltageCalOffset", "EXIT");

            return result;
        }

        /// <summary>
        /// Sends the raw current value to the registered programmer. The handle lookup, locking and
        /// exception wrapping are the same as in SetVoltage.
        /// </summary>
        void II2CProtocol.SetCurrent(uint loginHandle, ushort current)
        {
            UsbProgrammers.USBProgrammer activeProgrammer = null;

            Logs.Logger.Instance.Log(ClassName, "II2CProtocol.SetCurrent", "ENTER");
            try
            {
                LockMutex();

                activeProgrammer = Programmers.Get(loginHandle);

                if (activeProgrammer != null)
                {
                    SetCurrentCommand.SetCurrent(activeProgrammer, current);
                    Logs.Logger.Instance.Log(ClassName, "II2CProtocol.SetCurrent", "Performed a set current command");
                }
                else
                {
                    Logs.Logger.Instance.Log(ClassName, "II2CProtocol.SetCurrent", "Unable to locate programmer: Invalid login handle -> " + loginHandle.ToString(CultureInfo.InvariantCulture));
                    LoginHandleException exception = new LoginHandleException("Invalid login handle - Unable to locate corresponding programmer", loginHandle);
                    Logs.Logger.Instance.Log(ClassName, "II2CProtocol.SetCurrent", exception);
                    throw exception;
                }
            }
            catch (Exception e)
            {
                ProgrammerExceptions.ProgrammerException exception = new ProgrammerExceptions.ProgrammerException("Failed to set current on the speed port programmer", e);
                Logs.Logger.Instance.Log(ClassName, "II2CProtocol.SetCurrent", exception);

                throw exception;
            }
            finally
            {
                UnlockMutex();
            }

            Logs.Logger.Instance.Log(ClassName, "II2CProtocol.SetCurrent", "EXIT");
        }

        /// <summary>
        /// Sends the resistance value to the programmer as given, with no range check in this
        /// method. An out-of-range value is left for the command or the device to reject, and that
        /// failure is wrapped as a ProgrammerException.
        /// </summary>
        void II2CProtocol.SetPullups(uint loginHandle, ushort resistance)
        {
            UsbProgrammers.USBProgrammer activeProgrammer = null;

            Logs.Logger.Instance.Log(ClassName, "II2CProtocol.SetPullups", "ENTER");
            try
            {
                LockMutex();

                activeProgrammer = Programmers.Get(loginHandle);

                if (activeProgrammer != null)
                {
                    SetPullupsCommand.SetPullups(activeProgrammer, resistance);
                    Logs.Logger.Instance.Log(ClassName, "II2CProtocol.SetPullups", "Performed a set pullups command");
                }
                else
                {
                    Logs.Logger.Instance.Log(ClassName, "II2CProtocol.SetPullups", "Unable to locate programmer: Invalid login handle -> " + loginHandle.ToString(CultureInfo.InvariantCulture));
                    LoginHandleException exception = new LoginHandleException("Invalid login handle - Unable to locate corresponding programmer", loginHandle);
                    Logs.Logger.Instance.Log(ClassName, "II2CProtocol.SetPullups", exception);
                    throw exception;
                }
            }
            catch (Exception e)
            {

                ProgrammerExceptions.ProgrammerException exception = new ProgrammerExceptions.ProgrammerException("Failed to set pullups on the speed port programmer", e);
                Logs.Logger.Instance.Log(ClassName, "II2CProtocol.SetPullups", exception);

                throw exception;
            }
            finally
            {
                UnlockMutex();
            }

            Logs.Logger.Instance.Log(ClassName, "II2CProtocol.SetPullups", "EXIT");
        }

        /// <summary>
        /// Forwards the clock rate and the write and read timeouts as raw bytes in one setup
        /// command. This method does not scale or validate them.
        /// </summary>
        void II2CProtocol.I2CSetup(uint loginHandle, byte clockRate, byte writeTimeout, byte readTimeout)
        {
            UsbProgrammers.USBProgrammer activeProgrammer = null;

            Logs.Logger.Instance.Log(ClassName, "II2CProtocol.I2CSetup", "ENTER");
            try
            {
                LockMutex();

                activeProgrammer = Programmers.Get(loginHandle);

                if (activeProgrammer != null)
                {
                    I2CSetupCommand.SetI2C(activeProgrammer, clockRate, writeTimeout, readTimeout);
                    Logs.Logger.Instance.Log(ClassName, "II2CProtocol.I2CSetup", "Performed an I2C Setup command");
                }
                else
                {
                    Logs.Logger.Instance.Log(ClassName, "II2CProtocol.I2CSetup", "Unable to locate programmer: Invalid login handle -> " + loginHandle.ToString(CultureInfo.InvariantCulture));
                    LoginHandleException exception = new LoginHandleException("Invalid login handle - Unable to locate corresponding programmer", loginHandle);
                    Logs.Logger.Instance.Log(ClassName, "II2CProtocol.I2CSetup", exception);
                    throw exception;
                }
            }
            catch (Exception e)
            {
                ProgrammerExceptions.ProgrammerException exception = new ProgrammerExceptions.ProgrammerException("Failed to set up the I2C on the speed port programmer", e);
                Logs.Logger.Instance.Log(ClassName, "II2CProtocol.I2CSetup", exception);

                throw exception;
            }
            finally
            {
                UnlockMutex();
            }

            Logs.Logger.Instance.Log(ClassName, "II2CProtocol.I2CSetup", "EXIT");
        }

        /// <summary>
        /// Returns the acknowledge result that I2CWriteCommand reports for the given channel and
        /// slave address. It is false when the call throws before the command runs, though in that
        /// case the caller sees the exception instead.
        /// </summary>
        bool II2CProtocol.I2CWrite(uint loginHandle, byte channel, byte slaveAddress, bool ackFlag, Byte[] data)
        {
            UsbProgrammers.USBProgrammer activeProgrammer = null;
            bool ack = false;

            Logs.Logger.Instance.Log(ClassName, "II2CProtocol.I2CWrite", "ENTER");

            try
            {
                LockMutex();

                activeProgrammer = Programmers.Get(loginHandle);

                if (activeProgrammer != null)
                {
                    ack = I2CWriteCommand.I2CWrite(activeProgrammer, channel, slaveAddress, data);
                    Logs.Logger.Instance.Log(ClassName, "II2CProtocol.I2CWrite", "Performed an I2C write command");
                }
                else
                {
                    Logs.Logger.Instance.Log(ClassName, "II2CProtocol.I2CWrite", "Unable to locate programmer: Invalid login handle -> " + loginHandle.ToString(CultureInfo.InvariantCulture));
                    LoginHandleException exception = new LoginHandleException("Invalid login handle - Unable to locate corresponding programmer", loginHandle);
                    Logs.Logger.Instance.Log(ClassName, "II2CProtocol.I2CWrite", exception);

                    throw exception;
                }
            }
            catch (Exception e)
            {
                // Unlike most operations, this one lets ProgrammerException and I2CException pass
                // through unchanged; a bare throw keeps their original stack trace. Any other
                // exception type is wrapped in a new ProgrammerException.
                if(e is ProgrammerExceptions.ProgrammerException || e is ProgrammerExceptions.I2CException)
                {
                    Logs.Logger.Instance.Log(ClassName, "II2CProtocol.I2CWrite", e);
                    throw;
                }
                else
                {
                    ProgrammerExceptions.ProgrammerException exception = new ProgrammerExceptions.ProgrammerException("Failed to send I2C Write request via the Speed Port programmer", e);
                    Logs.Logger.Instance.Log(ClassName, "II2CProtocol.I2CWrite", exception);

                    throw exception;
                }
            }
            finally
            {
                UnlockMutex();
            }

            Logs.Logger.Instance.Log(ClassName, "II2CProtocol.I2CWrite", "EXIT");

            return ack;
        }

        /// <summary>
        /// Reads numberOfBytesToRead bytes from the slave on the given channel and returns the
        /// array that the command produces. The error handling matches I2CWrite: programmer and I2C
        /// exceptions are rethrown as they are, and anything else is wrapped.
        /// </summary>
        Byte[] II2CProtocol.I2CRead(uint loginHandle, byte channel, byte slaveAddress, bool ackFlag, ushort respTimeout, ushort numberOfBytesToRead)
        {

            UsbProgrammers.USBProgrammer activeProgrammer = null;

            Logs.Logger.Instance.Log(ClassName, "II2CProtocol.I2CRead", "ENTER");

            Byte[] data;

            try
            {
                LockMutex();

                activeProgrammer = Programmers.Get(loginHandle);

                if (activeProgrammer != null)
                {
                    // A fresh command object is created for each read, so no read state carries
                    // over between calls.
                    I2CReadCommand cmd = new I2CReadCommand();

                    data = cmd.I2CRead(activeProgrammer, channel, slaveAddress, numberOfBytesToRead);
                    Logs.Logger.Instance.Log(ClassName, "II2CProtocol.I2CRead", "Performed an I2C read command");
                }
                else
                {
                    Logs.Logger.Instance.Log(ClassName, "II2CProtocol.I2CRead", "Unable to locate programmer: Invalid login handle -> " + loginHandle.ToString(CultureInfo.InvariantCulture));
                    LoginHandleException exception = new LoginHandleException("Invalid login handle - Unable to locate corresponding programmer", loginHandle);
                    Logs.Logger.Instance.Log(ClassName, "II2CProtocol.I2CRead", exception);

                    throw exception;
                }
            }
            catch (Exception e)
            {
                if (e is ProgrammerExceptions.ProgrammerException || e is ProgrammerExceptions.I2CException)
                {
                    Logs.Logger.Instance.Log(ClassName, "II2CProtocol.I2CRead", e);
                    throw;
                }
                else
                {
                    ProgrammerExceptions.ProgrammerException exception = new ProgrammerExceptions.ProgrammerException("Failed to send I2C Read request via the Speed Port programmer", e);
                    Logs.Logger.Instance.Log(ClassName, "II2CProtocol.I2CRead", exception);

                    throw exception;
                }
            }
            finally
            {
                UnlockMutex();
            }
            Logs.Logger.Instance.Log(ClassName, "II2CProtocol.I2CRead", "EXIT");

            return data;
        }

        /// <summary>
        /// Takes a right and a left channel number in one command and returns the raw bytes that
        /// the device reports for the line states. The bytes are not interpreted here.
        /// </summary>
        public byte[] ReadI2CLineStates(uint loginHandle, byte channelRight, byte channelLeft)
        {
            byte[] bytesRead;

            UsbProgrammers.USBProgrammer activeProgrammer = null;

            Logs.Logger.Instance.Log(ClassName, "II2CProtocol.ReadI2CLineStates", "ENTER");
            try
            {
                LockMutex();

                activeProgrammer = Programmers.Get(loginHandle);

                if (activeProgrammer != null)
                {
                    bytesRead = ReadI2CLineStatesCommand.PerformReadI2CLineStates(activeProgrammer, channelRight, channelLeft);
                    Logs.Logger.Instance.Log(ClassName, "II2CProtocol.ReadI2CLineStates", "Performed an I2C Setup command");
                }
                else
                {
                    Logs.Logger.Instance.Log(ClassName, "II2CProtocol.ReadI2CLineStates", "Unable to locate programmer: Invalid login handle -> " + loginHandle.ToString(CultureInfo.InvariantCulture));
                    LoginHandleException exception = new LoginHandleException("Invalid login handle - Unable to locate corresponding programmer", loginHandle);
                    Logs.Logger.Instance.Log(ClassName, "II2CProtocol.ReadI2CLineStates", exception);
                    throw exception;
                }
            }
            catch (Exception e)
            {
                ProgrammerExceptions.ProgrammerException exception = new ProgrammerExceptions.ProgrammerException("Failed to Read I2C Line States on the speed port programmer", e);
                Logs.Logger.Instance.Log(ClassName, "II2CProtocol.ReadI2CLineStates", exception);

                throw exception;
            }
            finally
            {
                UnlockMutex();
            }

            Logs.Logger.Instance.Log(ClassName, "II2CProtocol.ReadI2CLineStates", "EXIT");

            return bytesRead;
        }

        #endregion

        #region ISpeedPortProgrammer Implementation

        /// <summary>
        /// Login is idempotent per device path. If a programmer is already registered for the path,
        /// its existing handle is returned and no second connection is opened. Otherwise a new
        /// connection goes through open, the login command, the max-size query, then registration,
        /// in that order.
        /// </summary>
        uint ISpeedPortProgrammer.Login(string devicePath)
        {
            uint result = 0;
            UsbProgrammers.USBProgrammer newProgrammer = null;

            Logs.Logger.Instance.Log(ClassName, "IProgrammer.Login", "ENTER");
            try
            {
                LockMutex();

                // The lookup is keyed by device path, not by handle, because the caller does not
                // yet hold a handle.
                newProgrammer = Programmers.Find(devicePath);

                if (newProgrammer == null)
                {
                    // Create new programmer
                    newProgrammer = new UsbProgrammers.USBProgrammer(devicePath);

                    // Open the programmer
                    newProgrammer.OpenProgrammer();
                    Logs.Logger.Instance.Log(ClassName, "IProgrammer.Login", "Opened the speed port programmer");

                    // Perform logged in command
                    LoginCommand login = new LoginCommand();
                    // The handle is issued by the device in reply to the login command. This class
                    // does not generate it.
                    result = login.Login(newProgrammer);
                    Logs.Logger.Instance.Log(ClassName, "IProgrammer.Login", "Logged into the speed port programmer");

                    // Determine the max response message size
                    GetMaxMsgSizeCommand maxMessageSize = new GetMaxMsgSizeCommand();
                    // The max response size is queried and stored on the programmer before it is
                    // registered, so every later handle-based command runs on a programmer that
                    // already has its limit set.
                    uint size = maxMessageSize.GetMaxMsgSize(newProgrammer);
                    newProgrammer.SetMaxRespMsgSize(size);

                    // Set login handle and save the programmer
                    newProgrammer.SetLoginHandle(result);
                    Programmers.Add(result, newProgrammer);
                    Logs.Logger.Instance.Log(ClassName, "IProgrammer.Login", "Saved the speed port programmer");
                }
                else
                {
                    // Get login handle of already opened programmer on this device path
                    result = (ushort)newProgrammer.GetLoginHandle();
                    Logs.Logger.Instance.Log(ClassName, "IProgrammer.Login", "Already logged into the programmer: login handle -> " + result.ToString(CultureInfo.InvariantCulture));

                }
            }
            catch (Exception e)
            {
                ProgrammerExceptions.ProgrammerException exception = new ProgrammerExceptions.ProgrammerException("Failed to open the speed port programmer", e);
                Logs.Logger.Instance.Log(ClassName, "IProgrammer.Login", exception);

                throw exception;
            }
            finally
            {
                // This cleanup runs on both success and failure. A new connection that failed
                // before SetLoginHandle is disposed, so a half-opened device is not left open. A
                // registered programmer with a nonzero handle is kept.
                if (newProgrammer != null && (newProgrammer.GetLoginHandle() == 0))
                {
                    newProgrammer.Dispose();
                }

                UnlockMutex();
            }

            Logs.Logger.Instance.Log(ClassName, "IProgrammer.Login", "EXIT");

            return result;
        }

        /// <summary>
        /// An unknown handle is not an error here: it is logged and true is returned. For a known
        /// handle the return value is whatever the logout command reports. The connection is then
        /// closed and the programmer removed from the registry.
        /// </summary>
        bool ISpeedPortProgrammer.Logout(uint loginHandle)
        {
            bool noError = false;

            UsbProgrammers.USBProgrammer activeProgrammer = null;

            Logs.Logger.Instance.Log(ClassName, "IProgrammer.Logout", "ENTER");
            try
            {
                LockMutex();

                activeProgrammer = Programmers.Get(loginHandle);

                if (activeProgrammer != null)
                {
                    // Perform Logout Command
                    noError = LogoutCommnad.Logout(activeProgrammer);
                    Logs.Logger.Instance.Log(ClassName, "IProgrammer.Logout", "Completed the logout command");

                    // Programmer close operation
                    activeProgrammer.CloseProgrammer();

                    // Remove from the Programmers list
                    Programmers.Delete(loginHandle);

                }
                else
                {
                    Logs.Logger.Instance.Log(ClassName, "IProgrammer.Logout", "Could not find the programmer: login handle -> " + loginHandle.ToString(CultureInfo.InvariantCulture));
                    noError = true;
                }

            }
            catch (Exception e)
            {
                // The device failure is still reported as a ProgrammerException, but the
                // programmer is closed and deleted before it is thrown.
                ProgrammerExceptions.ProgrammerException exception = new ProgrammerExceptions.ProgrammerException("Failed to close the speed port programmer", e);
                Logs.Logger.Instance.Log(ClassName, "IProgrammer.Logout", exception);
                //Close the programmer and remove it from the programmers list if there is an error to prevent multiple login attempts
                activeProgrammer.CloseProgrammer();

                // Remove from the Programmers list
                Programmers.Delete(loginHandle);
                noError = true;
                throw exception;
            }
            finally
            {
                // Disposal runs whenever a programmer was found, whether logout succeeded or not.
                // The handle must not be reused after this call.
                if (activeProgrammer != null)
                {
                    activeProgrammer.Dispose();
                }
                UnlockMutex();
            }

            Logs.Logger.Instance.Log(ClassName, "IProgrammer.Logout", "EXIT");

            return noError;
        }

        /// <summary>
        /// Returns true only when the device reports a logged-in flag of exactly 1. Any other flag
        /// value gives false. An unknown handle throws, wrapped as ProgrammerException, rather than
        /// returning false.
        /// </summary>
        bool ISpeedPortProgrammer.LoggedIn(uint loginHandle)
        {
            bool LoggedIn = false;

            UsbProgrammers.USBProgrammer activeProgrammer = null;

            Logs.Logger.Instance.Log(ClassName, "IProgrammer.LoggedIn", "ENTER");

            try
            {
                LockMutex();

                activeProgrammer = Programmers.Get(loginHandle);
                if (activeProgrammer != null)
                {
                    LoggedInCommand loggedIn = new LoggedInCommand();
                    if (loggedIn.LoggedIn(activeProgrammer).LoggedInFlag == 1)
                    {
                        LoggedIn = true;
                    }

                    Logs.Logger.Instance.Log(ClassName, "IProgrammer.LoggedIn", "Performed a logged in command");
                }
                else
                {
                    Logs.Logger.Instance.Log(ClassName, "IProgrammer.LoggedIn", "Unable to locate programmer: Invalid login handle -> " + loginHandle.ToString(CultureInfo.InvariantCulture));
                    LoginHandleException exception = new LoginHandleException("Invalid login handle - Unable to locate corresponding programmer", loginHandle);
                    Logs.Logger.Instance.Log(ClassName, "IProgrammer.LoggedIn", exception);
                    throw exception;
                }

            }
            catch (Exception e)
            {
                ProgrammerExceptions.ProgrammerException exception = new ProgrammerExceptions.ProgrammerException("Failed to get the login status from the speed port programmer", e);
                Logs.Logger.Instance.Log(ClassName, "IProgrammer.LoggedIn", exception);

                throw exception;
            }
            finally
            {
                UnlockMutex();
            }

            Logs.Logger.Instance.Log(ClassName, "IProgrammer.LoggedIn", "EXIT");

            return LoggedIn;

    
        }

        /// <summary>
        /// Asks a device whether any session is logged in, addressed by device path, so no handle
        /// is needed. A programmer already registered for the path is used as it is. Otherwise a
        /// temporary connection is opened just for this query.
        /// </summary>
        bool ISpeedPortProgrammer.AnyLoggedIn(string devicePath)
        {
            bool isAnyLoggedIn = false;

            UsbProgrammers.USBProgrammer noLoginHandleHelperProgrammer = null;
            // Marks whether this call opened the connection itself. Only such a temporary
            // connection is disposed in finally, so a registered programmer stays open for its
            // owner.
            bool runtimeGeneratedHandler = false;

            Logs.Logger.Instance.Log(ClassName, "IProgrammer.AnyLoggedIn", "ENTER");

            try
            {
                LockMutex();

                Logs.Logger.Instance.Log(ClassName, "IProgrammer.AnyLoggedIn", "Look up programmer");

                noLoginHandleHelperProgrammer = Programmers.Find(devicePath);

                Logs.Logger.Instance.Log(ClassName, "IProgrammer.AnyLoggedIn", "Find programmer with this device path");


                if (noLoginHandleHelperProgrammer == null)
                {
                    Logs.Logger.Instance.Log(ClassName, "IProgrammer.AnyLoggedIn", "Not currently logged into this programmer.");

                    // Create new programmer
                    noLoginHandleHelperProgrammer = new UsbProgrammers.USBProgrammer(devicePath);

                    // Open the programmer
                    noLoginHandleHelperProgrammer.OpenProgrammer();
                    runtimeGeneratedHandler = true;

                    Logs.Logger.Instance.Log(ClassName, "IProgrammer.AnyLoggedIn", "Created and opened this new programmer.");
                }
 
                AnyLoggedInCommand anyLoggedIn = new AnyLoggedInCommand();

                // The answer is true only when the reported flag equals 1. Any other value gives
                // false.
                if (anyLoggedIn.AnyLoggedIn(noLoginHandleHelperProgrammer).LoggedInFlag == 1)
                {
                    isAnyLoggedIn = true;
                }
                    
                Logs.Logger.Instance.Log(ClassName, "IProgrammer.AnyLoggedIn", "Performed anyloggedin command on the programmer.");
 
            }
            catch (Exception e)
            {
                ProgrammerExceptions.ProgrammerException exception = new ProgrammerExceptions.ProgrammerException("Failed to get the any login status from the speed port programmer", e);
                Logs.Logger.Instance.Log(ClassName, "IProgrammer.AnyLoggedIn", exception);

                throw exception;
            }
            finally
            {
                if(noLoginHandleHelperProgrammer != null && runtimeGeneratedHandler)
                {
                    noLoginHandleHelperProgrammer.Dispose();
                }

                UnlockMutex();
            }
            
            Logs.Logger.Instance.Log(ClassName, "IProgrammer.AnyLoggedIn", "EXIT");

            return isAnyLoggedIn;
        } 

        /// <summary>
        /// Returns the whole Status object from the logged-in command. LoggedIn and Ping reduce the
        /// same reply to a comparison of its LoggedInFlag with 1.
        /// </summary>
        Status ISpeedPortProgrammer.GetStatus(uint loginHandle)
        {
            UsbProgrammers.USBProgrammer activeProgrammer = null;
            Status status = null;

            Logs.Logger.Instance.Log(ClassName, "IProgrammer.GetStatus", "ENTER");
            try
            {
                LockMutex();

                activeProgrammer = Programmers.Get(loginHandle);

                if (activeProgrammer != null)
                {
                    LoggedInCommand loggedIn = new LoggedInCommand();
                    status = loggedIn.LoggedIn(activeProgrammer);
                    Logs.Logger.Instance.Log(ClassName, "IProgrammer.GetStatus", "Performed a get status command");
                }
                else
                {
                    Logs.Logger.Instance.Log(ClassName, "IProgrammer.GetStatus", "Unable to locate programmer: Invalid login handle -> " + loginHandle.ToString(CultureInfo.InvariantCulture));
                    LoginHandleException exception = new LoginHandleException("Invalid login handle - Unable to locate corresponding programmer", loginHandle);
                    Logs.Logger.Instance.Log(ClassName, "IProgrammer.GetStatus", exception);

                    throw exception;
                }
            }
            catch (Exception e)
            {
                ProgrammerExceptions.ProgrammerException exception = new ProgrammerExceptions.ProgrammerException("Failed to get status from the speed port programmer", e);
                Logs.Logger.Instance.Log(ClassName, "IProgrammer.GetStatus", exception);

                throw exception;
            }
            finally
            {
                UnlockMutex();
            }

            Logs.Logger.Instance.Log(ClassName, "IProgrammer.GetStatus", "EXIT");

            return status;
        }

        /// <summary>
        /// Works with or without a login. It uses the registered programmer for the path, or opens
        /// a temporary one and disposes it in finally. Of the version reply, only the firmware
        /// string is returned.
        /// </summary>
        string ISpeedPortProgrammer.GetEmbeddedSoftwareVersion(string devicePath)
        {
            Misc.Version version = new Misc.Version();
            UsbProgrammers.USBProgrammer activeProgrammer = null;
            bool runtimeGeneratedProgrammer = false;

            Logs.Logger.Instance.Log(ClassName, "IProgrammer.GetEmbeddedSoftwareVersion", "ENTER");

            try
            {
                LockMutex();

                activeProgrammer = Programmers.Find(devicePath);

                Logs.Logger.Instance.Log(ClassName, "IProgrammer.GetEmbeddedSoftwareVersion", "Find programmer with this device path");

                if (activeProgrammer == null)
                {
                    Logs.Logger.Instance.Log(ClassName, "IProgrammer.GetEmbeddedSoftwareVersion", "Not currently logged into this programmer.");

                    // Create new programmer
                    activeProgrammer = new UsbProgrammers.USBProgrammer(devicePath);

                    // Open the programmer
                    activeProgrammer.OpenProgrammer();
                    runtimeGeneratedProgrammer = true;

                    Logs.Logger.Instance.Log(ClassName, "IProgrammer.GetEmbeddedSoftwareVersion", "Created and opened this new programmer.");
                }

            
                GetVersionCommand versionCommand = new GetVersionCommand();
                version = versionCommand.GetVersion(activeProgrammer);
                
            }
            catch (Exception e)
            {
                ProgrammerExceptions.ProgrammerException exception = new ProgrammerExceptions.ProgrammerException("Failed to get the version from the speed port programmer", e);
                Logs.Logger.Instance.Log(ClassName, "IProgrammer.GetEmbeddedSoftwareVersion", exception);

                throw exception;
            }
            finally
            {
                if(activeProgrammer != null && runtimeGeneratedProgrammer)
                {
                    activeProgrammer.Dispose();
                }
                UnlockMutex();
            }

            Logs.Logger.Instance.Log(ClassName, "IProgrammer.GetEmbeddedSoftwareVersion", "EXIT");

            return version.GetFirmwareVersion;
        }

        /// <summary>
        /// Sends the same version command as GetEmbeddedSoftwareVersion and returns the hardware
        /// string from the reply. A caller that needs both strings makes two round trips to the
        /// device.
        /// </summary>
        string ISpeedPortProgrammer.GetHardwareVersion(string devicePath)
        {
            Misc.Version version = new Misc.Version();
            UsbProgrammers.USBProgrammer activeProgrammer = null;
            bool runtimeGeneratedProgrammer = false;

            Logs.Logger.Instance.Log(ClassName, "IProgrammer.GetHardwareVersion", "ENTER");
            try
            {
                LockMutex();

                activeProgrammer = Programmers.Find(devicePath);

                Logs.Logger.Instance.Log(ClassName, "IProgrammer.GetHardwareVersion", "Find programmer with this device path");

                if(activeProgrammer == null)
                {
                    Logs.Logger.Instance.Log(ClassName, "IProgrammer.GetHardwareVersion", "Not currently logged into this programmer.");

                    // Create new programmer
                    activeProgrammer = new UsbProgrammers.USBProgrammer(devicePath);

                    // Open the programmer
                    activeProgrammer.OpenProgrammer();
                    runtimeGeneratedProgrammer = true;

                    Logs.Logger.Instance.Log(ClassName, "IProgrammer.GetHardwareVersion", "Created and opened this new programmer.");
                }
                
                GetVersionCommand versionCommand = new GetVersionCommand();
                version = versionCommand.GetVersion(activeProgrammer);
            }
            catch (Exception e)
            {
                ProgrammerExceptions.ProgrammerException exception = new ProgrammerExceptions.ProgrammerException("Failed to get the version from the speed port programmer", e);
                Logs.Logger.Instance.Log(ClassName, "IProgrammer.GetHardwareVersion", exception);

                throw exception;
            }
            finally
            {
                if(activeProgrammer != null && runtimeGeneratedProgrammer)
                {
                    activeProgrammer.Dispose();
                }
                UnlockMutex();
            }

            Logs.Logger.Instance.Log(ClassName, "IProgrammer.GetEmbeddedSoftwareVersion", "EXIT");

            return version.GetHardwareVersion;
        }

        /// <summary>
        /// Queries the size through a registered or temporary programmer. Unlike Login, it only
        /// reports the value and does not store it on the programmer.
        /// </summary>
        uint ISpeedPortProgrammer.GetMaxMsgSize(string devicePath)
        {
            UsbProgrammers.USBProgrammer activeProgrammer = null;
            UInt16 maxMsgSize = 0;
            bool runtimeGeneratedProgrammer = false;

            Logs.Logger.Instance.Log(ClassName, "IProgrammer.GetMaxMsgSize", "ENTER");

            try
            {
                LockMutex();

                activeProgrammer = Programmers.Find(devicePath);

                Logs.Logger.Instance.Log(ClassName, "IProgrammer.GetMaxMsgSize", "Find programmer with this device path");

                if (activeProgrammer == null)
                {
                    Logs.Logger.Instance.Log(ClassName, "IProgrammer.GetMaxMsgSize", "Not currently logged into this programmer.");

                    // Create new programmer
                    activeProgrammer = new UsbProgrammers.USBProgrammer(devicePath);

                    // Open the programmer
                    activeProgrammer.OpenProgrammer();
                    runtimeGeneratedProgrammer = true;

                    Logs.Logger.Instance.Log(ClassName, "IProgrammer.GetMaxMsgSize", "Created and opened this new programmer.");
                }


                GetMaxMsgSizeCommand getMaxMsgSize = new GetMaxMsgSizeCommand();

                maxMsgSize = (UInt16)getMaxMsgSize.GetMaxMsgSize(activeProgrammer);

                Logs.Logger.Instance.Log(ClassName, "IProgrammer.GetMaxMsgSize", "Performed a get max msg size command");
                
            }
            catch (Exception e)
            {
                ProgrammerExceptions.ProgrammerException exception = new ProgrammerExceptions.ProgrammerException("Failed to get max msg size from the speed port programmer", e);
                Logs.Logger.Instance.Log(ClassName, "IProgrammer.GetMaxMsgSize", exception);

                throw exception;
            }
            finally
            {
                if(activeProgrammer != null && runtimeGeneratedProgrammer)
                {
                    activeProgrammer.Dispose();
                }
                UnlockMutex();
            }

            Logs.Logger.Instance.Log(ClassName, "IProgrammer.GetMaxMsgSize", "EXIT");

            return maxMsgSize;
        }


        /// <summary>
        /// Never throws for device failures. The catch logs the failure and the method returns
        /// false. An unknown handle also returns false without an exception. True means the device
        /// answered the logged-in command with a flag of 1.
        /// </summary>
        bool ISpeedPortProgrammer.Ping(uint loginHandle)
        {
            bool noError = false;
            UsbProgrammers.USBProgrammer activeProgrammer = null;
            Logs.Logger.Instance.Log(ClassName, "IProgrammer.Ping", "ENTER");
            try
            {
                LockMutex();

                activeProgrammer = Programmers.Get(loginHandle);

                if (activeProgrammer != null)
                {
                    LoggedInCommand loggedInCommand = new LoggedInCommand();
                    if (loggedInCommand.LoggedIn(activeProgrammer).LoggedInFlag == 1)
                    {
                        noError = true;
                    }
                }
                else
                {
                    Logs.Logger.Instance.Log(ClassName, "IProgrammer.Ping", "Unable to locate programmer: Invalid login handle -> " + loginHandle.ToString(CultureInfo.InvariantCulture));
                }
            }
            catch (Exception)
            {
                Logs.Logger.Instance.Log(ClassName, "IProgrammer.Ping", "Failed to get a ping response from the Speedport programmer");
            }
            finally
            {
                UnlockMutex();
            }

            Logs.Logger.Instance.Log(ClassName, "IProgrammer.Ping", "EXIT, ping result = " + noError.ToString());

            return noError;
        }

        /// <summary>
        /// Resets only a programmer that is already registered for the path. With nothing
        /// registered it does nothing and returns true. On success the programmer is closed and
        /// removed under its own handle, so that handle stops working. Failures come back as
        /// ProgrammerException.
        /// </summary>
        bool ISpeedPortProgrammer.Reset(string devicePath)
        {
            UsbProgrammers.USBProgrammer activeProgrammer = null;
            bool noError = true;

            Logs.Logger.Instance.Log(ClassName, "IProgrammer.Reset", "ENTER");
            try
            {
                LockMutex();

                activeProgrammer = Programmers.Find(devicePath);

                if (activeProgrammer != null)
                {
                    ResetCommand.Reset(activeProgrammer);

                    activeProgrammer.CloseProgrammer();

                    // The registry entry is deleted using the handle stored on the programmer,
                    // because this method was given only a device path.
                    Programmers.Delete(activeProgrammer.GetLoginHandle());
                }
            }
            catch (Exception e)
            {
                ProgrammerExceptions.ProgrammerException exception = new ProgrammerExceptions.ProgrammerException("Failed to reset the speed port programmer", e);
                Logs.Logger.Instance.Log(ClassName, "IProgrammer.Reset", exception);

                noError = false;
                throw exception;
            }
            finally
            {
                
                UnlockMutex();
            }

            Logs.Logger.Instance.Log(ClassName, "IProgrammer.Reset", "EXIT");

            return noError;
        }

        /// <summary>
        /// Enumerates attached devices through the static GetDeviceList and returns true when at
        /// least one is found. The registry is not consulted, so the answer does not depend on any
        /// login. Errors come back as ProgrammerDetectionException, not ProgrammerException.
        /// </summary>
        bool ISpeedPortProgrammer.DetectProgrammer()
        {
            bool foundProgrammer = false;

            Logs.Logger.Instance.Log(ClassName, "IProgrammer.DetectProgrammers", "ENTER");
            try
            {
                LockMutex();

                List<UsbProgrammers.USBProgrammer> DeviceList = UsbProgrammers.USBProgrammer.GetDeviceList();
                if (DeviceList.Count != 0)
                {
                    foundProgrammer = true;
                    Logs.Logger.Instance.Log(ClassName, "IProgrammer.DetectProgrammers", "Found one or more speed port programmers");
                }
            }
            catch (Exception e)
            {
                ProgrammerExceptions.ProgrammerDetectionException exception = new ProgrammerExceptions.ProgrammerDetectionException("Failure during detection of the speed port programmer(s)", e);
                Logs.Logger.Instance.Log(ClassName, "IProgrammer.DetectProgrammers", exception);

                throw exception;
            }
            finally
            {
                UnlockMutex();
            }

            Logs.Logger.Instance.Log(ClassName, "IProgrammer.DetectProgrammers", "EXIT");

            return foundProgrammer;
        }


        ArrayList ISpeedPortProgrammer.GetProgrammers
        {
            get
            {
                // Inside this getter the name Programmers refers to this local list, not to the
                // registry property, so the registry is not read or changed here.
                ArrayList Programmers = new ArrayList();

                Logs.Logger.Instance.Log(ClassName, "IProgrammer.GetProgrammers", "ENTER");
                try
                {
                    LockMutex();

                    List<UsbProgrammers.USBProgrammer> DeviceList = UsbProgrammers.USBProgrammer.GetDeviceList();

                    Logs.Logger.Instance.Log(ClassName, "IProgrammer.GetProgrammers", "Iterating over the speed port programmers found");

                    foreach (var device in DeviceList)
                    {
                        UsbProgrammers.USBProgrammer talkingUSBProgrammer = device;

                        Logs.Logger.Instance.Log(ClassName, "IProgrammer.GetProgrammers", "Found speed port programmer -> " + talkingUSBProgrammer.GetDevicePath().ToString(CultureInfo.InvariantCulture));

                        // Each entry added is the device path string. Calling ToString with a
                        // format provider on a string returns the same string.
                        Programmers.Add(talkingUSBProgrammer.GetDevicePath().ToString(CultureInfo.InvariantCulture));
                    }
                }
                catch (Exception e)
                {
                    ProgrammerExceptions.ProgrammerDetectionException exception = new ProgrammerExceptions.ProgrammerDetectionException("Failure during get of the speed port programmer(s)", e);
                    Logs.Logger.Instance.Log(ClassName, "IProgrammer.GetProgrammers", exception);

                    throw exception;
                }
                finally
                {
                    UnlockMutex();
                }

                Logs.Logger.Instance.Log(ClassName, "IProgrammer.GetProgrammers", "EXIT");

                return Programmers;
            }
        }

        /// <summary>
        /// Loopback runs only on a device that is not logged in. A path with a registered
        /// programmer is refused with an exception. For an unregistered path a temporary connection
        /// is opened, the payload is sent and echoed, and the connection is disposed in finally.
        /// </summary>
        byte[] ISpeedPortProgrammer.LoopBack(string devicePath, ushort payloadSize, byte[] payload)
        {
            UsbProgrammers.USBProgrammer activeProgrammer = null;

            // A null payload throws at this line, outside the try. It therefore reaches the caller
            // unwrapped and before the mutex is taken.
            byte[] result = new byte[payload.Length];

            Logs.Logger.Instance.Log(ClassName, "IProgrammer.LoopBack", "ENTER");
            try
            {
                LockMutex();

                activeProgrammer = Programmers.Find(devicePath);

                if (activeProgrammer == null)
                {
                    // Create new programmer
                    activeProgrammer = new UsbProgrammers.USBProgrammer(devicePath);

                    // Open the programmer
                    activeProgrammer.OpenProgrammer();
                    Logs.Logger.Instance.Log(ClassName, "IProgrammer.LoopBack", "Opened the speed port programmer");


                    result = LoopBackCommand.LoopBack(activeProgrammer, payloadSize, payload);
                    Logs.Logger.Instance.Log(ClassName, "IProgrammer.LoopBack", "Looped back from the speed port programmer");
                }
                else
                {
                    // The local is cleared before throwing so that the finally block does not
                    // dispose the programmer that another caller registered for this path.
                    activeProgrammer = null;
                    ProgrammerExceptions.ProgrammerException exception = new ProgrammerExceptions.ProgrammerException("Failed to get the any loop back status from the speed port programmer");
                    Logs.Logger.Instance.Log(ClassName, "IProgrammer.LoopBack", exception);

                    throw exception;
                }

            }
            catch (Exception e)
            {
                // The refusal thrown above is also caught here, so the caller gets a
                // ProgrammerException whose inner exception is the refusal.
                ProgrammerExceptions.ProgrammerException exception = new ProgrammerExceptions.ProgrammerException("Failed to loop back from the speed port programmer", e);
                Logs.Logger.Instance.Log(ClassName, "IProgrammer.LoopBack", exception);

                throw exception;
            }
            finally
            {
                if(activeProgrammer != null)
                {
                    activeProgrammer.Dispose();
                }
                UnlockMutex();
            }

            Logs.Logger.Instance.Log(ClassName, "IProgrammer.LoopBack", "EXIT");

            return result;
        }

        /// <summary>
        /// Writes the data to the given memory block through the registered programmer. Block range
        /// and data length are not checked in this method.
        /// </summary>
        void ISpeedPortProgrammer.WriteEeprom(uint loginHandle, ushort memoryBlock, byte[] data)
        {
            UsbProgrammers.USBProgrammer activeProgrammer = null;

            Logs.Logger.Instance.Log(ClassName, "IProgrammer.WriteEEPROM", "ENTER");
            try
            {
                LockMutex();

                activeProgrammer = Programmers.Get(loginHandle);

                if (activeProgrammer != null)
                {
                    WriteEepromCommand.WriteEEPROM(activeProgrammer, memoryBlock, data);
                    Logs.Logger.Instance.Log(ClassName, "IProgrammer.WriteEEPROM", "Performed a write EEPROM command");
                }
                else
                {
                    Logs.Logger.Instance.Log(ClassName, "IProgrammer.WriteEEPROM", "Unable to locate programmer: Invalid login handle -> " + loginHandle.ToString(CultureInfo.InvariantCulture));
                    LoginHandleException exception = new LoginHandleException("Invalid login handle - Unable to locate corresponding programmer", loginHandle);
                    Logs.Logger.Instance.Log(ClassName, "IProgrammer.WriteEEPROM", exception);
                    throw exception;
                }
            }
            catch (Exception e)
            {
                ProgrammerExceptions.ProgrammerException exception = new ProgrammerExceptions.ProgrammerException("Failed to write to EEPROM on the speed port programmer", e);
                Logs.Logger.Instance.Log(ClassName, "IProgrammer.WriteEEPROM", exception);

                throw exception;
            }
            finally
            {
                UnlockMutex();
            }

            Logs.Logger.Instance.Log(ClassName, "IProgrammer.WriteEEPROM", "EXIT");
        }

        /// <summary>
        /// Reads numberOfBytesToRead bytes from the given memory block and returns the array that
        /// the command produces. The array is not copied or checked here.
        /// </summary>
        byte[] ISpeedPortProgrammer.ReadEeprom(uint loginHandle, ushort memoryBlock, ushort numberOfBytesToRead)
        {
            byte[] data;

            UsbProgrammers.USBProgrammer activeProgrammer = null;

            Logs.Logger.Instance.Log(ClassName, "IProgrammer.ReadEEPROM", "ENTER");
            try
            {
                LockMutex();

                activeProgrammer = Programmers.Get(loginHandle);

                if (activeProgrammer != null)
                {
                    ReadEepromCommand read = new ReadEepromCommand();
                    data = read.ReadEeprom(activeProgrammer, memoryBlock, numberOfBytesToRead);
                    Logs.Logger.Instance.Log(ClassName, "IProgrammer.ReadEEPROM", "Performed a read EEPROM command");
                }
                else
                {
                    Logs.Logger.Instance.Log(ClassName, "IProgrammer.ReadEEPROM", "Unable to locate programmer: Invalid login handle -> " + loginHandle.ToString(CultureInfo.InvariantCulture));
                    LoginHandleException exception = new LoginHandleException("Invalid login handle - Unable to locate corresponding programmer", loginHandle);
                    Logs.Logger.Instance.Log(ClassName, "IProgrammer.ReadEEPROM", exception);

                    throw exception;
                }
            }
            catch (Exception e)
            {
                ProgrammerExceptions.ProgrammerException exception = new ProgrammerExceptions.ProgrammerException("Failed to read from EEPROM on the speed port programmer", e);
                Logs.Logger.Instance.Log(ClassName, "IProgrammer.ReadEEPROM", exception);

                throw exception;
            }
            finally
            {
                UnlockMutex();
            }

            Logs.Logger.Instance.Log(ClassName, "IProgrammer.ReadEEPROM", "EXIT");

            return data;
        }

        /// <summary>
        /// Forwards the password and the serial bytes to the device. The programmer stays logged in
        /// and registered afterwards, unlike the unit-test variant.
        /// </summary>
        void ISpeedPortProgrammer.SetSerialNumber(uint loginHandle, ushort password, byte[] serialNumber)
        {
            UsbProgrammers.USBProgrammer activeProgrammer = null;

            Logs.Logger.Instance.Log(ClassName, "IProgrammer.SetSerialNumber", "ENTER");
            try
            {
                LockMutex();

                activeProgrammer = Programmers.Get(loginHandle);

                if (activeProgrammer != null)
                {
                    SetSerialNumberCommand.SetSerialNumber(activeProgrammer, password, serialNumber);
                    Logs.Logger.Instance.Log(ClassName, "IProgrammer.SetSerialNumber", "Performed a set serial command");
                }
                else
                {
                    Logs.Logger.Instance.Log(ClassName, "IProgrammer.SetSerialNumber", "Unable to locate programmer: Invalid login handle -> " + loginHandle.ToString(CultureInfo.InvariantCulture));
                    LoginHandleException exception = new LoginHandleException("Invalid login handle - Unable to locate corresponding programmer", loginHandle);
                    Logs.Logger.Instance.Log(ClassName, "IProgrammer.SetSerialNumber", exception);
                    throw exception;
                }
            }
            catch (Exception e)
            {
                ProgrammerExceptions.ProgrammerException exception = new ProgrammerExceptions.ProgrammerException("Failed to set the serial number on the speed port programmer", e);
                Logs.Logger.Instance.Log(ClassName, "IProgrammer.SetSerialNumber", exception);

                throw exception;
            }
            finally
            {
                UnlockMutex();
            }

            Logs.Logger.Instance.Log(ClassName, "IProgrammer.SetSerialNumber", "EXIT");
        }

        /// <summary>
        /// After writing the serial number, this variant resets the device and gives up the
        /// session. The handle is zeroed, the connection closed and the registry entry deleted, so
        /// the caller's handle is no longer valid and a new Login is needed. Its log entries use
        /// the SetSerialNumber name.
        /// </summary>
        void ISpeedPortProgrammer.SetSerialNumberForUnitTest(uint loginHandle, ushort password, byte[] serialNumber)
        {
            UsbProgrammers.USBProgrammer activeProgrammer = null;

            Logs.Logger.Instance.Log(ClassName, "IProgrammer.SetSerialNumber", "ENTER");
            try
            {
                LockMutex();

                activeProgrammer = Programmers.Get(loginHandle);

                if (activeProgrammer != null)
                {
                    SetSerialNumberCommand.SetSerialNumber(activeProgrammer, password, serialNumber);
                    Logs.Logger.Instance.Log(ClassName, "IProgrammer.SetSerialNumber", "Performed a set serial command");

                    ResetCommand.Reset(activeProgrammer);
                    // The handle is zeroed before close and delete, leaving this programmer object
                    // with a handle of 0, the value that the finally blocks of Login and
                    // GetSerialNumber test for disposal.
                    activeProgrammer.SetLoginHandle(0);
                    activeProgrammer.CloseProgrammer();
                    Programmers.Delete(loginHandle);

                }
                else
                {
                    Logs.Logger.Instance.Log(ClassName, "IProgrammer.SetSerialNumber", "Unable to locate programmer: Invalid login handle -> " + loginHandle.ToString(CultureInfo.InvariantCulture));
                    LoginHandleException exception = new LoginHandleException("Invalid login handle - Unable to locate corresponding programmer", loginHandle);
                    Logs.Logger.Instance.Log(ClassName, "IProgrammer.SetSerialNumber", exception);
                    throw exception;
                }
            }
            catch (Exception e)
            {
                ProgrammerExceptions.ProgrammerException exception = new ProgrammerExceptions.ProgrammerException("Failed to set the serial number on the speed port programmer", e);
                Logs.Logger.Instance.Log(ClassName, "IProgrammer.SetSerialNumber", exception);

                throw exception;
            }
            finally
            {
                UnlockMutex();
            }

            Logs.Logger.Instance.Log(ClassName, "IProgrammer.SetSerialNumber", "EXIT");
        }
        /// <summary>
        /// Reads the serial number by device path and also stores it on the programmer object. A
        /// temporary programmer is opened when none is registered for the path.
        /// </summary>
        string ISpeedPortProgrammer.GetSerialNumber(string devicePath)
        {
            string serialNumber = null;

            UsbProgrammers.USBProgrammer activeProgrammer = null;
            bool runtimeGeneratedProgrammer = false;

            Logs.Logger.Instance.Log(ClassName, "IProgrammer.GetSerialNumber", "ENTER");
            try
            {
                LockMutex();

                activeProgrammer = Programmers.Find(devicePath);

                if(activeProgrammer == null)
                {
                    // Create new programmer
                    activeProgrammer = new UsbProgrammers.USBProgrammer(devicePath);

                    // Open the programmer
                    activeProgrammer.OpenProgrammer();
                    runtimeGeneratedProgrammer = true;
                    Logs.Logger.Instance.Log(ClassName, "IProgrammer.GetSerialNumber", "Opened the speed port programmer");
                }
                GetSerialNumberCommand serial = new GetSerialNumberCommand();
                serialNumber = serial.GetSerialNumber(activeProgrammer);
                // Caches the string on the programmer, which for a registered programmer lasts for
                // the rest of its session.
                activeProgrammer.SetSerialNumber(serialNumber);
                Logs.Logger.Instance.Log(ClassName, "IProgrammer.GetSerialNumber", "Retrieved the serial number of the speed port programmer");

            }
            catch (Exception e)
            {
                ProgrammerExceptions.ProgrammerException exception = new ProgrammerExceptions.ProgrammerException("Failed to open the speed port programmer", e);
                Logs.Logger.Instance.Log(ClassName, "IProgrammer.GetSerialNumber", exception);

                throw exception;
            }
            finally
            {
                //LoginHandle for serial number tests set to 0, dispose the programmer so that other programmers can login.
                if (activeProgrammer != null && runtimeGeneratedProgrammer)
                {
                    activeProgrammer.Dispose();
                }
                else if (activeProgrammer != null && activeProgrammer.GetLoginHandle() == 0)
                {
                    activeProgrammer.Dispose();
                }
                UnlockMutex();
            }

            Logs.Logger.Instance.Log(ClassName, "IProgrammer.GetSerialNumber", "EXIT");

            return serialNumber;
        }

        /// <summary>
        /// Compares the firmware version in the file found from searchPath with the version on the
        /// device. Only when the file is newer does it stream the binary in numbered chunks and
        /// then commit them. It returns the commit result, false when no update was needed, and
        /// false when a MissingFileException occurs. A missing file is therefore not reported as an
        /// error.
        /// </summary>
        bool ISpeedPortProgrammer.UpdateFirmwareIfOutOfDate(uint loginHandle, string searchPath)
        {
            // This check runs before the lock and outside the try, so an empty or null path throws
            // a plain ArgumentException that is not wrapped.
            if(string.IsNullOrEmpty(searchPath))
            {
                throw new ArgumentException("searchPath must not be empty or null");
            }

            UsbProgrammers.USBProgrammer activeProgrammer = null;

            bool fileCommitted = false;

            Logs.Logger.Instance.Log(ClassName, "IProgrammer.UpdateFirmwareIfOutOfDate", "ENTER");

            try
            {
                LockMutex();

                activeProgrammer = Programmers.Get(loginHandle);


                if (activeProgrammer != null)
                {
                    try
                    {
                        FirmwareXMLFile fwUpgradeFileToUse = new FirmwareXMLFile(searchPath);

                        string upgradeFileVersion = fwUpgradeFileToUse.FirmwareVersion();

                        string firmwareVersion = new GetVersionCommand().GetVersion(activeProgrammer).GetFirmwareVersion;

                        // The file version comes first, so a result above 0 means the file is
                        // newer. For example, file "1.10.0" against device "1.9.7" gives 1 and
                        // triggers the update. Equal or older versions skip the write.
                        if (CompareFirmwareVersions(upgradeFileVersion, firmwareVersion) > 0)
                        {
                            // The whole binary is loaded into memory in one read before any chunk
                            // is sent.
                            byte[] binaryData = File.ReadAllBytes(fwUpgradeFileToUse.ReleaseBinaryFilename());

                            // Setup the array stateful input variables 
                            UInt16 sequenceNumStateful = 0;
                            // These two counters advance together on each pass: the sequence
                            // number by 1 and the source offset by MAX_FIRMWARE_SIZE, so chunk n
                            // starts at byte n * 1024.
                            int byteArrayLocationStateful = 0;

                                // Get length of the binary firmware file
                                int firmwareLength = binaryData.Length;

                            // Setup the firmware arrays
                            byte[] firmwareUpgradeArray;
                            byte[] expectedFirmwareResponse;

                            if (firmwareLength >= Constants.MAX_FIRMWARE_SIZE - 11)
                            {
                                firmwareUpgradeArray = new byte[Constants.MAX_FIRMWARE_SIZE];
                                expectedFirmwareResponse = new byte[Constants.MAX_FIRMWARE_SIZE];
                            }
                            else
                            {
                                firmwareUpgradeArray = new byte[binaryData.Length];
                                expectedFirmwareResponse = new byte[binaryData.Length];
                            }


                            // Chunk count is the length divided by the chunk size, rounded up
                            // below. For 2500 bytes, 2500 / 1024 gives 2.44, which becomes 3. For
                            // 2048 bytes it gives exactly 2. Any length up to 1024, including an
                            // empty file, gives 1.
                            float total_iterations = firmwareLength > Constants.MAX_FIRMWARE_SIZE ? (firmwareLength / (float)Constants.MAX_FIRMWARE_SIZE) : 1;

                            int numberOfIterations;

                            if (total_iterations - (int)total_iterations > 0)
                            {
                                numberOfIterations = (int)total_iterations + 1;
                            }
                            else
                            {
                                numberOfIterations = (int)total_iterations;
                            }

                            for (int iteration = 0; iteration < numberOfIterations; iteration++)
                            {
                                int offset = iteration * Constants.MAX_FIRMWARE_SIZE;

                                // The last chunk holds only the remaining bytes. For 2500 bytes
                                // the third pass has offset 2048 and copies 2500 - 2048 = 452
                                // bytes. For an empty file the single chunk has 0 bytes.
                                if (binaryData.Length < (offset + Constants.MAX_FIRMWARE_SIZE))
                                {
                                    firmwareUpgradeArray = new byte[binaryData.Length - offset];
                                    Array.Copy(binaryData, byteArrayLocationStateful, firmwareUpgradeArray, 0, binaryData.Length - offset);
                                }
                                else
                                {
                                    firmwareUpgradeArray = new byte[Constants.MAX_FIRMWARE_SIZE];
                                    Array.Copy(binaryData, byteArrayLocationStateful, firmwareUpgradeArray, 0, Constants.MAX_FIRMWARE_SIZE);
                                }

                                // Chunks go out in order with sequence numbers starting at 0. A
                                // failure on any chunk leaves through the outer catch as
                                // ProgrammerException, and no commit is sent.
                                WriteFirmwareCommand.WriteFirmware(activeProgrammer, sequenceNumStateful, firmwareUpgradeArray);
                                Logs.Logger.Instance.Log(ClassName, "IProgrammer.UpdateFirmwareIfOutOfDate", "Performed a write firmware command");

                                sequenceNumStateful++;
                                byteArrayLocationStateful = byteArrayLocationStateful + Constants.MAX_FIRMWARE_SIZE;
                            }

                            // After the loop the sequence number equals the number of chunks sent,
                            // for example 3 for 2500 bytes, and that count is what the commit
                            // receives.
                            fileCommitted = CommitFirmwareCommand.Commit(activeProgrammer, sequenceNumStateful);
                        }
                        else
                        {
                            Logs.Logger.Instance.Log(ClassName, "IProgrammer.UpdateFirmwareIfOutOfDate", "No firmware upgrade needed");

                            fileCommitted = false;
                        }
                    }
                    catch (MissingFileException missingEx)
                    {
                        // A missing firmware file is logged and turns into a false return instead
                        // of an exception. Other failures inside the inner try reach the outer
                        // catch and are wrapped.
                        Logs.Logger.Instance.Log(ClassName, "IProgrammer.UpdateFirmwareIfOutOfDate", missingEx);

                        fileCommitted = false;
                    }
                }
                else
                {
                        Logs.Logger.Instance.Log(ClassName, "IProgrammer.UpdateFirmwareIfOutOfDate", "Unable to locate programmer: Invalid login handle -> " + loginHandle.ToString(CultureInfo.InvariantCulture));
                        LoginHandleException exception = new LoginHandleException("Invalid login handle - Unable to locate corresponding programmer", loginHandle);
                        Logs.Logger.Instance.Log(ClassName, "IProgrammer.UpdateFirmwareIfOutOfDate", exception);

                        throw exception;
                }
            }
            catch (Exception e)
            {
                ProgrammerExceptions.ProgrammerException exception = new ProgrammerExceptions.ProgrammerException("Failed to write firmware on the speed port programmer", e);
                Logs.Logger.Instance.Log(ClassName, "IProgrammer.UpdateFirmwareIfOutOfDate", exception);

                throw exception;
            }
            finally
            {
                UnlockMutex();
            }

            Logs.Logger.Instance.Log(ClassName, "IProgrammer.UpdateFirmwareIfOutOfDate", "EXIT");

            return fileCommitted;
        }

        /// <summary>
        /// Sends only the commit step, with the block count chosen by the caller.
        /// UpdateFirmwareIfOutOfDate passes the number of chunks it wrote, so a caller doing its
        /// own writes should pass its own chunk count.
        /// </summary>
        bool ISpeedPortProgrammer.CommitFirmware(uint loginHandle, ushort numberOfMemoryBlocks)
        {
            UsbProgrammers.USBProgrammer activeProgrammer = null;
            bool fileCommitted = false;

            Logs.Logger.Instance.Log(ClassName, "IProgrammer.CommitFirmware", "ENTER");
            try
            {
                LockMutex();

                activeProgrammer = Programmers.Get(loginHandle);

                if (activeProgrammer != null)
                {
                    fileCommitted = CommitFirmwareCommand.Commit(activeProgrammer, numberOfMemoryBlocks);
                    Logs.Logger.Instance.Log(ClassName, "IProgrammer.CommitFirmware", "Performed a commit firmware command");
                }
                else
                {
                    Logs.Logger.Instance.Log(ClassName, "IProgrammer.CommitFirmware", "Unable to locate programmer: Invalid login handle -> " + loginHandle.ToString(CultureInfo.InvariantCulture));
                    LoginHandleException exception = new LoginHandleException("Invalid login handle - Unable to locate corresponding programmer", loginHandle);
                    Logs.Logger.Instance.Log(ClassName, "IProgrammer.CommitFirmware", exception);

                    throw exception;
                }
            }
            catch (Exception e)
            {
                ProgrammerExceptions.ProgrammerException exception = new ProgrammerExceptions.ProgrammerException("Failed to commit firmware on the speed port programmer", e);
                Logs.Logger.Instance.Log(ClassName, "IProgrammer.CommitFirmware", exception);

                throw exception;
            }
            finally
            {
                UnlockMutex();
            }

            Logs.Logger.Instance.Log(ClassName, "IProgrammer.CommitFirmware", "EXIT");

            return fileCommitted;
        }

        /// <summary>
        /// Public on the class. A new LED command object is created for each call, and the side and
        /// action enums are forwarded unchanged. Lookup, locking and wrapping work as in the other
        /// handle-based operations.
        /// </summary>
        public void LedAction(uint loginHandle, Enums.LEDSide side, Enums.LEDAction action)
        {
            UsbProgrammers.USBProgrammer activeProgrammer = null;

            Logs.Logger.Instance.Log(ClassName, "IProgrammer.LEDAction", "ENTER");
            try
            {
                LockMutex();

                activeProgrammer = Programmers.Get(loginHandle);

                if (activeProgrammer != null)
                {
                    LEDControlCommand command = new LEDControlCommand();

                    command.PerformLEDAction(activeProgrammer, side, action);
                }
                else
                {
                    Logs.Logger.Instance.Log(ClassName, "IProgrammer.LEDAction", "Unable to locate programmer: Invalid login handle -> " + loginHandle.ToString(CultureInfo.InvariantCulture));
                    LoginHandleException exception = new LoginHandleException("Invalid login handle - Unable to locate corresponding programmer", loginHandle);
                    Logs.Logger.Instance.Log(ClassName, "IProgrammer.LEDAction", exception);

                    throw exception;
                }
            }
            catch (Exception e)
            {
                ProgrammerExceptions.ProgrammerException exception = new ProgrammerExceptions.ProgrammerException("Failed to perform the LED action on the speed port programmer", e);
                Logs.Logger.Instance.Log(ClassName, "IProgrammer.LEDAction", exception);

                throw exception;
            }
            finally
            {
                UnlockMutex();
            }

            Logs.Logger.Instance.Log(ClassName, "IProgrammer.LEDAction", "EXIT");
        }

        /// <summary>
        /// Sends the boot EEPROM, secondary EEPROM and DAC addresses in one command, as given. This
        /// method does not validate them.
        /// </summary>
        public void SetEEPROMI2CAddresses(uint loginHandle, byte bootEepromAddress, byte secondaryEepromAddress, byte dacAddress)
        {
            UsbProgrammers.USBProgrammer activeProgrammer = null;

            Logs.Logger.Instance.Log(ClassName, "IProgrammer.SetEEPROMI2CAddresses", "ENTER");
            try
            {
                LockMutex();

                activeProgrammer = Programmers.Get(loginHandle);

                if (activeProgrammer != null)
                {
                    SetEEPROMI2CAddressesCommand command = new SetEEPROMI2CAddressesCommand();

                    command.PerformSetEEPROMI2CAddresses(activeProgrammer, bootEepromAddress, secondaryEepromAddress, dacAddress);
                }
                else
                {
                    Logs.Logger.Instance.Log(ClassName, "IProgrammer.SetEEPROMI2CAddresses", "Unable to locate programmer: Invalid login handle -> " + loginHandle.ToString(CultureInfo.InvariantCulture));
                    LoginHandleException exception = new LoginHandleException("Invalid login handle - Unable to locate corresponding programmer", loginHandle);
                    Logs.Logger.Instance.Log(ClassName, "IProgrammer.SetEEPROMI2CAddresses", exception);
                    throw exception;
                }
            }
            catch (Exception e)
            {
                ProgrammerExceptions.ProgrammerException exception = new ProgrammerExceptions.ProgrammerException("Failed to perform the Set EEPROM I2C Addresses on the speed port programmer", e);
                Logs.Logger.Instance.Log(ClassName, "IProgrammer.SetEEPROMI2CAddresses", exception);

                throw exception;
            }
            finally
            {
                UnlockMutex();
            }

            Logs.Logger.Instance.Log(ClassName, "IProgrammer.SetEEPROMI2CAddresses", "EXIT");
        }

        /// <summary>
        /// Returns the path held by the registered programmer, which lets a caller that kept only
        /// the handle reach the path-based operations.
        /// </summary>
        string ISpeedPortProgrammer.GetDevicePath(uint loginHandle)
        {
            string devicePath = null;

            UsbProgrammers.USBProgrammer activeProgrammer = null;

            Logs.Logger.Instance.Log(ClassName, "IProgrammer.GetDevicePath", "ENTER");
            try
            {
                LockMutex();

                activeProgrammer = Programmers.Get(loginHandle);

                if (activeProgrammer != null)
                {

                    devicePath = activeProgrammer.GetDevicePath();

                }
                else
                {
                    Logs.Logger.Instance.Log(ClassName, "IProgrammer.GetDevicePath", "Unable to locate programmer: Invalid login handle -> " + loginHandle.ToString(CultureInfo.InvariantCulture));
                    LoginHandleException exception = new LoginHandleException("Invalid login handle - Unable to locate corresponding programmer", loginHandle);
                    Logs.Logger.Instance.Log(ClassName, "IProgrammer.GetDevicePath", exception);

                    throw exception;
                }
            }
            catch (Exception e)
            {
                ProgrammerExceptions.ProgrammerException exception = new ProgrammerExceptions.ProgrammerException("Failed to get the device path for the USB wireless programmer", e);
                Logs.Logger.Instance.Log(ClassName, "IProgrammer.GetDevicePath", exception);

                throw exception;
            }
            finally
            {
                UnlockMutex();
            }

            Logs.Logger.Instance.Log(ClassName, "IProgrammer.GetDevicePath", "EXIT");

            return devicePath;
        }

        /// <summary>
        /// Returns the success flag from the initialize command as it is. Device errors surface as
        /// ProgrammerException rather than as false.
        /// </summary>
        bool ISpeedPortProgrammer.InitializeEEPROM(uint loginHandle)
        {
            bool eepromInitialized = false;

            UsbProgrammers.USBProgrammer activeProgrammer = null;

            Logs.Logger.Instance.Log(ClassName, "IProgrammer.InitializeEEPROM", "ENTER");
            try
            {
                LockMutex();

                activeProgrammer = Programmers.Get(loginHandle);

                if (activeProgrammer != null)
                {
                    InitializeEEPROMCommand command = new InitializeEEPROMCommand();

                    eepromInitialized = command.InitializeEEPROM(activeProgrammer);

                }
                else
                {
                    Logs.Logger.Instance.Log(ClassName, "IProgrammer.InitializeEEPROM", "Unable to locate programmer: Invalid login handle -> " + loginHandle.ToString(CultureInfo.InvariantCulture));
                    LoginHandleException exception = new LoginHandleException("Invalid login handle - Unable to locate corresponding programmer", loginHandle);
                    Logs.Logger.Instance.Log(ClassName, "IProgrammer.InitializeEEPROM", exception);

                    throw exception;
                }
            }
            catch (Exception e)
            {
                ProgrammerExceptions.ProgrammerException exception = new ProgrammerExceptions.ProgrammerException("Failed to Initialize EEPROM on the speed port programmer", e);
                Logs.Logger.Instance.Log(ClassName, "IProgrammer.InitializeEEPROM", exception);

                throw exception;
            }
            finally
            {
                UnlockMutex();
            }

            Logs.Logger.Instance.Log(ClassName, "IProgrammer.InitializeEEPROM", "EXIT");

            return eepromInitialized;
        }


        /// <summary>
        /// Public on the class. It returns the command's success flag, and an unknown handle or a
        /// device error throws a wrapped exception instead.
        /// </summary>
        public bool EnableBootloaderUpgrade(uint loginHandle)
        {
            bool bootloaderUpgradeEnabled = false;

            UsbProgrammers.USBProgrammer activeProgrammer = null;

            Logs.Logger.Instance.Log(ClassName, "IProgrammer.EnableBootloaderUpgrade", "ENTER");
            try
            {
                LockMutex();

                activeProgrammer = Programmers.Get(loginHandle);

                if (activeProgrammer != null)
                {
                    EnableBootloaderUpgradeCommand command = new EnableBootloaderUpgradeCommand();

                    bootloaderUpgradeEnabled = command.EnableBootloaderUpgrade(activeProgrammer);

                }
                else
                {
                    Logs.Logger.Instance.Log(ClassName, "IProgrammer.EnableBootloaderUpgrade", "Unable to locate programmer: Invalid login handle -> " + loginHandle.ToString(CultureInfo.InvariantCulture));
                    LoginHandleException exception = new LoginHandleException("Invalid login handle - Unable to locate corresponding programmer", loginHandle);
                    Logs.Logger.Instance.Log(ClassName, "IProgrammer.EnableBootloaderUpgrade", exception);

                    throw exception;
                }
            }
            catch (Exception e)
            {
                ProgrammerExceptions.ProgrammerException exception = new ProgrammerExceptions.ProgrammerException("Failed to Enable Bootloader Upgrade on the speed port programmer", e);
                Logs.Logger.Instance.Log(ClassName, "IProgrammer.EnableBootloaderUpgrade", exception);

                throw exception;
            }
            finally
            {
                UnlockMutex();
            }

            Logs.Logger.Instance.Log(ClassName, "IProgrammer.EnableBootloaderUpgrade", "EXIT");

            return bootloaderUpgradeEnabled;
        }

        /// <summary>
        /// Perform flush of hardware buffer.
        /// </summary>
        /// <param name="devicePath">Path of the device to flush.</param>
        bool ISpeedPortProgrammer.Flush(string devicePath)
        {
            // Stays false unless the programmer's Flush call succeeds. Like Ping, this method logs
            // exceptions and does not throw them, so false covers both a failed flush and an error
            // while opening the device.
            bool noError = false;

            UsbProgrammers.USBProgrammer activeProgrammer = null;

            // True only when this call opened its own connection. The finally block then disposes
            // it and leaves any registered programmer open.
            bool runtimeGeneratedProgrammer = false;

            Logs.Logger.Instance.Log(ClassName, "IProgrammer.Flush", "ENTER");
            try
            {
                LockMutex();

                Logs.Logger.Instance.Log(ClassName, "IProgrammer.Flush", "Look up programmer");

                activeProgrammer = Programmers.Find(devicePath);

                Logs.Logger.Instance.Log(ClassName, "IProgrammer.Flush", "Find programmer with this device path");

                if (activeProgrammer == null)
                {
                    Logs.Logger.Instance.Log(ClassName, "IProgrammer.Flush", "Not currently logged into this programmer.");

                    // Create new programmer
                    activeProgrammer = new UsbProgrammers.USBProgrammer(devicePath);

                    // Open the programmer
                    activeProgrammer.OpenProgrammer();
                    runtimeGeneratedProgrammer = true;

                    Logs.Logger.Instance.Log(ClassName, "IProgrammer.Flush", "Created and opened this new programmer.");
                }

                noError = activeProgrammer.Flush();

                Logs.Logger.Instance.Log(ClassName, "IProgrammer.Flush", "Performed a flush operation on the programmer.");
            }
            catch (Exception e)
            {
                Logs.Logger.Instance.Log(ClassName, "IProgrammer.Flush", "Failed to flush the speed port programmer - " + e.ToString());
            }
            finally
            {
                if (activeProgrammer != null && runtimeGeneratedProgrammer)
                {
                    activeProgrammer.Dispose();
                }
                UnlockMutex();
            }

            Logs.Logger.Instance.Log(ClassName, "IProgrammer.Flush", "EXIT");

            return noError;
        }

        /// <summary>
        /// Allows calling environment to ignore the programmers mutex usage to prevent deadlock on certain
        /// specialized API's.
        /// </summary>
        void ISpeedPortProgrammer.IgnoreThreadAccessMutex(bool bIgnore)
        {
            Logs.Logger.Instance.Log(ClassName, "IProgrammer.IgnoreThreadAccessMutex", "ENTER");

            try
            {
                // Takes effect at the next LockMutex or UnlockMutex call. The assignment itself is
                // not guarded by the mutex, so it should be made while no operation is in
                // progress.
                IgnoreThreadAccessMutex = bIgnore;
                Logs.Logger.Instance.Log(ClassName, "IProgrammer.IgnoreThreadAccessMutex", "Saved the ignore thread access mutex setting provided as input");
            }
            catch (Exception e)
            {
                Logs.Logger.Instance.Log(ClassName, "IProgrammer.IgnoreThreadAccessMutex", "Failed to save the ignore thread access setting - " + e.ToString());
            }

            Logs.Logger.Instance.Log(ClassName, "IProgrammer.IgnoreThreadAccessMutex", "EXIT");
        }

        #endregion

        #region Utility Functions

        //Private Function i.e reads the file and returns data as a byte array
        private static byte[] ReadBinaryFile(string binaryFileNameWithFullPath)
        {
            // Open file for reading
            using (FileStream fsSource = File.OpenRead(binaryFileNameWithFullPath))
            {
                int bufferSize = 32768;
                if (bufferSize < 1)
                {
                    bufferSize = 32 * 1024;
                }
                // Create a byte array of file size.
                byte[] bytes = new byte[bufferSize];

                int totalBytesRead = 0;
                int bytesRead;

                while ((bytesRead = fsSource.Read(bytes, totalBytesRead, bytes.Length - totalBytesRead)) > 0)
                {
                    totalBytesRead += bytesRead;
                    if (totalBytesRead == bytes.Length)
                    {
                        // ReadByte returns -1 only at end of file, so a full buffer with -1 here
                        // means the file is exactly a whole number of buffer lengths and can be
                        // returned without a copy.
                        int nextByte = fsSource.ReadByte();
                        if (nextByte == -1)
                        {
                            // Done reading file.
                            return bytes;
                        }
                        // The buffer wasn't large enough. Expand it 
                        byte[] newBuffer = new byte[bytes.Length * 2];
                        System.Array.Copy(bytes, newBuffer, bytes.Length);
                        // The probed byte is already consumed from the stream, so it is stored at
                        // the next index before reading resumes.
                        newBuffer[totalBytesRead] = (byte)nextByte;
                        bytes = newBuffer;
                        totalBytesRead++;
                    }
                }
                // Buffer is now too big. 
                byte[] returnByteArrayResult = new byte[totalBytesRead];
                System.Array.Copy(bytes, returnByteArrayResult, totalBytesRead);
                return returnByteArrayResult;
            }
        }

        /// <summary>
        /// Compares contents, not references. Two nulls count as equal, one null as unequal, and
        /// then lengths and each byte in order decide. The first mismatching byte ends the loop
        /// with false.
        /// </summary>
        private static bool CompareByteArrays(byte[] data1, byte[] data2)
        {
            // Check lengths
            if ((data1 == null) && (data2 == null))
            {
                return true;
            }

            if ((data1 == null) || (data2 == null))
            {
                return false;
            }

            if (data1.Length != data2.Length)
            {
                return false;
            }

            // Do the comparison
            for (int i = 0; i < data1.Length; i++)
            {
                if (data1[i] != data2[i])
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Compares firmware versions of the format "1.2.3" denoting major.minor.build
        /// </summary>
        /// <param name="version1">First version string to compare</param>
        /// <param name="version2">Second version string to compare</param>
        /// <returns>
        /// -1 if version1 is older firmware
        /// 0 if they are equal
        /// 1 if version 2 is older
        /// </returns>
        public static int CompareFirmwareVersions(string version1, string version2)
        {
            string[] version1Segments = version1.Split(new[] { '.' }, 3);
            string[] version2Segments = version2.Split(new[] { '.' }, 3);

            UInt32 v1Major = Convert.ToUInt32(version1Segments[0], CultureInfo.InvariantCulture);
            UInt32 v1Minor = Convert.ToUInt32(version1Segments[1], CultureInfo.InvariantCulture);
            UInt32 v1Build = Convert.ToUInt32(version1Segments[2], CultureInfo.InvariantCulture);

            UInt32 v2Major = Convert.ToUInt32(version2Segments[0], CultureInfo.InvariantCulture);
            UInt32 v2Minor = Convert.ToUInt32(version2Segments[1], CultureInfo.InvariantCulture);
            UInt32 v2Build = Convert.ToUInt32(version2Segments[2], CultureInfo.InvariantCulture);

            // Segments are compared as numbers in major, minor, build order, and the first
            // difference decides. For example, "1.10.0" against "1.9.7" returns 1 because 10 > 9,
            // where a string comparison would rank it lower.
            if (v1Major < v2Major) return -1;
            else if (v1Major > v2Major) return 1;

            if (v1Minor < v2Minor) return -1;
            else if (v1Minor > v2Minor) return 1;

            if (v1Build < v2Build) return -1;
            else if (v1Build > v2Build) return 1;

            return 0;
        }

        #endregion
    }

}
