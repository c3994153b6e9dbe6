using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using PRINOZO.FCP.Programmers.Connection;
using PRINOZO.Common.Logging;
using Serilog;
using Serilog.Core;
using Serilog.Events;
using Serilog.Formatting.Compact;
using Zenrovio.DALNOREN.NordicBLE.BLE;
using Zenrovio.DALNOREN.NordicBLE.BLE.Central;
using Zenrovio.DALNOREN.NordicBLE.IoC;
using Logger = PRINOZO.Common.Logging.Logger;
namespace PRINOZO.FCP.Programmers.BLE.Nordic
{
    public class NordicBleTransceiverFactory
        : BleTransceiverFactory
    {
        #region Construction

        public NordicBleTransceiverFactory()
            : this(Logger.Common().BindCategory("Nordic"))
        {
        }

        public NordicBleTransceiverFactory(ICategorizedLogger log)
            : base(log)
        {
            // Each static setting is read once under the shared lock, so the values used below
            // stay consistent even if another thread changes them meanwhile.
            var logLevel = NordicLogLevel;
            var logEndPoint = CustomLogEndPoint;
            // Unless logging is restricted to the separate file and custom endpoint, a missing
            // custom endpoint is replaced by a sink that forwards to this factory's categorized
            // log.
            if (!LogToSeparateFileAndCustomLogEndpointOnly
                && null == logEndPoint)
            {
                logEndPoint = new CategorizedLogSink(Log);
            }

            // Logging setup runs in every constructor call and reads the static settings at that
            // moment, so they must be set before the factory is created. Verbose output is
            // switched on only when the level is Debug or Verbose.
            NordicBLEInstanceProvider.ConfigureLogging(DedicatedLogFilePath, logLevel, LogEventLevel.Debug >= logLevel, logSink: logEndPoint);
        }

#endregion

#region ProgrammerType

        protected override ProgrammerType ProgrammerType => Nordic.NordicProgrammer.ProgrammerTypeName;

#endregion

#region MinimumFirmwareVersion

        /// <summary>
        /// Dongles whose firmware is below this version are left out of the connected list
        /// entirely.
        /// </summary>
        private static readonly Version MinimumFirmwareVersion = new Version("1.0.1.5");

#endregion

#region NordicLogLevel

        /// <summary>
        /// One lock guards all four static logging settings.
        /// </summary>
        private static readonly object _staticLogConfigurationLock = new object();

        private static LogEventLevel _nordicLogLevel = LogEventLevel.Information;
        public static LogEventLevel NordicLogLevel
        {
            get
            {
                lock (_staticLogConfigurationLock)
                    return _nordicLogLevel;
            }
            set
            {
                lock (_staticLogConfigurationLock)
                    _nordicLogLevel = value;
            }
        }

#endregion

#region DedicatedLogFilePath

        private static string _dedicatedLogFilePath;

        /// <summary>
        /// The path, including filename, for Nordic's special logging.
        /// </summary>
        public static string DedicatedLogFilePath
        {
            get { lock (_staticLogConfigurationLock) { return _dedicatedLogFilePath; } }
            set { lock (_staticLogConfigurationLock) _dedicatedLogFilePath = value; }
        }

#endregion

#region LogToSeparateFileAndCustomLogEndpointOnly

        private static bool _logToSeparateFileAndCustomLogEndpointOnly = false;
        // ReSharper disable UnusedMember.Global
        public static bool LogToSeparateFileAndCustomLogEndpointOnly
        // ReSharper restore UnusedMember.Global
        {
            get { lock (_staticLogConfigurationLock) { return _logToSeparateFileAndCustomLogEndpointOnly; } }
            set { lock (_staticLogConfigurationLock) _logToSeparateFileAndCustomLogEndpointOnly = value; }
        }

#endregion

#region CustomLogEndPoint

        private static ILogEventSink _customLogEndpoint;
        /// <summary>
        /// The log sink for diagnostic logging.
        /// </summary>
        public static ILogEventSink CustomLogEndPoint
        {
            get { lock (_staticLogConfigurationLock) { return _customLogEndpoint; } }
            set { lock (_staticLogConfigurationLock) _customLogEndpoint = value; }
        }

#endregion

#region GetConnectedTransceiversAsync

        public override async Task<IReadOnlyCollection<BleTransceiverInfo>> GetConnectedTransceiversAsync(CancellationToken cancellationToken = default)
        {
            try
            {
                // Any failure while enumerating, including cancellation, is caught by the outer
                // handler and yields an empty list rather than an exception.
                var dongles = await NordicBLEInstanceProvider.DongleEnumerator.EnumerateDongles(cancellationToken).ConfigureAwait(false);
                var dongleList = new List<BleTransceiverInfo>(dongles.Count);
                foreach (var dongle in dongles)
                {
                    string serialNumber;
                    try
                    {
                        // The dongle is opened only to read its firmware and serial number, and is
                        // disposed at the end of this block, before the entry is added.
                        await using var openedDongle = await NordicBLEInstanceProvider.DongleEnumerator.ConstructAndOpenNordicBLEDongle(dongle.Label, cancellationToken: cancellationToken).ConfigureAwait(false);
                        if (openedDongle.FirmwareVersion < MinimumFirmwareVersion)
                        {
                            Log.Warn($"Firmware version {openedDongle.FirmwareVersion} is below the minimum support version {MinimumFirmwareVersion} for Nordic dongle on port {openedDongle.PortName}.");
                            // A dongle with too-old firmware is skipped with a warning, not
                            // reported as an error.
                            continue;
                        }

                        // An available update is only logged; the dongle is still listed.
                        var (isUpdateAvailable, newVersion) = await openedDongle.IsEmbeddedFirmwareUpgradeAvailableAsync().ConfigureAwait(false);
                        if (isUpdateAvailable)
                        {
                            Log.Info($"A firmware update to {newVersion} is available for Nordic programmer {openedDongle.SerialNumber}.");
                        }
                        serialNumber = openedDongle.SerialNumber;
                    }
                    catch (Exception exception)
                    {
                        // A dongle that cannot be opened or queried is logged and skipped, so one
                        // faulty port does not hide the others.
                        Log.Error($"Caught { exception.Message } " +
                            $"attempting to query Nordic dongle on port { dongle.Label } " +
                            $"to retrieve serial number, skipping.", exception);
                        continue;
                    }

                    // The port label is kept as the identifier used to reach the dongle later.
                    dongleList.Add(new BleTransceiverInfo(dongle.Label, "NordicBLE", serialNumber, BleTransceiverType.NordicDongle));
                }

                return dongleList;
            }
            catch
            {
                return new List<BleTransceiverInfo>();
            }
        }

#endregion

#region CreateAsync

        public override Task<IBleProgrammerConnection> CreateAsync(BleTransceiverInfo info)
        {
            // No connection work happens here; the connection object is returned already
            // completed.
            return Task.FromResult<IBleProgrammerConnection>(new NordicProgrammerConnection(info, Log));
        }

#endregion
    }
}
