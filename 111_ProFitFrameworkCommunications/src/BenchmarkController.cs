using System;
using System.IO;
using PRINOZO.Common.Logging;
using PRINOZO.App.HearingAid;
using PRINOZO.Common.ComponentFramework.Data;
using System.Diagnostics;
using ProFit.Framework.Components;
using ProFit.Framework.Configuration;
using ProFit.Framework.Utils;
using System.Collections.Concurrent;
using PRINOZO.Fitting.HearingAid;
using PRINOZO.FCP.Programmers;
using PRINOZO.TeldeLia.Definition.ProductStructures;
using PRINOZO.VirtualFitting.Features.AcousticOptions;

namespace ProFit.Framework.Communications
{
    /// <summary>
    /// Computes how much time it takes to perform certain actions
    /// </summary>
    public class BenchmarkController
    {
        private enum FittingMode
        {
            /// <summary>
            /// NONE means no screen timing is pending; OnQuickFitLoaded resets to it after one
            /// measurement, so later loads write nothing until a new launch or simulation sets the
            /// mode again.
            /// </summary>
            NONE,
            LIVE,
            SIMULATED
        }

        /// <summary>
        /// Set once the launch-to-QuickFit time is written; after that CheckSkipPatientSelection
        /// returns false for the rest of the process.
        /// </summary>
        private static bool CheckLaunchToQuickFitComplete = false;

        /// <summary>
        /// Rows go to BenchmarkTimes.csv in the user's Documents folder, and every run appends
        /// rather than overwrites.
        /// </summary>
        private static readonly string OutputFile = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments), "BenchmarkTimes.csv");
        /// <summary>
        /// Times are formatted with the invariant culture so the CSV reads the same on every
        /// locale, for example "3/7/2024 02:05:09 PM".
        /// </summary>
        private static readonly string DatePattern = "M/d/yyyy hh:mm:ss tt";
        /// <summary>
        /// Nothing assigns this field, so CheckRunBenchmarks rereads the settings and reparses the
        /// configuration on every call.
        /// </summary>
        private static readonly bool? CheckDoBenchmarking = null;

        private static DateTime LaunchTime;

        private static DateTime SimulateStartTime;
        private static DateTime SimulateToQuickFitTime;
        private static DateTime LaunchToQuickFitTime;

        private static IMarketedHearingAidController SimulatedLeftInstrument;
        private static IMarketedHearingAidController SimulatedRightInstrument;

        private static FittingMode FitMode;

        // lock for making sure we don't write over ourselves
        private static readonly object writeLock = new object();

        // Configurable value for matching serial numbers
        private static readonly string[] SerialNum = new string[2];

        // Configurable value for programmer type
        private static string ProgrammerTypeName;

        // Configurable number of instruments to simulate or connect -- see MatchedAids below!
        public static int NumAids;

        // Counter for how many connected matching AIDs
        private static int MatchedAids = 0;

        // TRUE if the launch time is already logged
        private static bool LaunchTimeLogged = false;

        #region public

        /// <summary>
        /// Called when QuickFit launches (during Startup.OnStartup function call or very beginning of ControllerWPF() function)
        /// To get closest to the first displayed QuickFit screen (either No Instruments Found or Choose Side), put at the top of the ControllerWPF() function which is called (once) by the framework
        /// Saves the LaunchTime (the time the program launches)
        /// </summary>
        public static void OnLaunch()
        {
            // Taken before any check so that launch-to-screen time starts as early as possible;
            // the mode is set to LIVE even when benchmarking is off.
            LaunchTime = DateTime.Now;
            FitMode = FittingMode.LIVE;

            // Don't overwrite... append
            if (CheckLogFileExists())
            {
                // The launch row is written here only if the CSV already exists; otherwise
                // OnQuickFitLoaded writes it later so a run that never reaches a fitting screen
                // leaves no row.
                try
                {
                    File.AppendAllText(OutputFile, "\r\n\r\nLaunchTime, " + LaunchTime.ToString(DatePattern, System.Globalization.CultureInfo.InvariantCulture));
                    LaunchTimeLogged = true;
                }
                catch (IOException) { }
            }
        }

        /// <summary>
        /// Called when QuickFit has finished loading the firstFittingBaseView
        /// Saves the LaunchTime (immediately after the program launches) if it was not logged yet and the time when the QuickFit screen is first displayed after simulating or connecting.
        /// </summary>
        public static void OnQuickFitLoaded(ICommunicationsManager communicationsManager)
        {
            // Both branches write LaunchTime at most once per process; whichever branch runs, the
            // mode returns to NONE so the timing is measured once.
            if (!CheckRunBenchmarks())
                return;

            if (FitMode == FittingMode.SIMULATED)
            {
                // so we don't write out LaunchTime when there is no instrument connected
                if (!LaunchTimeLogged)
                {
                    LaunchTimeLogged = true;
                    WriteToLog("\r\nLaunchTime, " + LaunchTime.ToString(DatePattern, System.Globalization.CultureInfo.InvariantCulture));
                }

                // The mode is cleared only after the handler runs, because the handler itself
                // checks for SIMULATED.
                OnQuickFitLoadedFromSimulate();
                FitMode = FittingMode.NONE;
            }
            else if (FitMode == FittingMode.LIVE)
            {
                // so we don't write out LaunchTime when there is no instrument connected
                if (!LaunchTimeLogged)
                {
                    LaunchTimeLogged = true;
                    WriteToLog("\r\nLaunchTime, " + LaunchTime.ToString(DatePattern, System.Globalization.CultureInfo.InvariantCulture));
                }

                // The handler checks for LIVE, so the reset to NONE must come after it.
                OnQuickFitLoadedFromLaunch(communicationsManager);
                FitMode = FittingMode.NONE;
            }
        }

        /// <summary>
        /// Called when QuickFit (SaveGraph screen) has finished loading the firstFittingBaseView from Launching to Connecting to an Instrument
        /// Saves the LaunchTime (immediately after the program launches) and the time when the QuickFit screen is first displayed after the read has been complete; the side, product, style, matrix and device id of each instrument in live fitting are written to the log
        /// Does not automatically connect with two instruments with matching serial numbers, requires a click to Connect Both or Connect Left or Connect Right
        /// </summary>
        /// <param name="communicationsManager"></param>
        private static void OnQuickFitLoadedFromLaunch(ICommunicationsManager communicationsManager)
        {
            // The handler writes nothing until the matched count reaches NumAids. The mode is
            // still reset afterwards, so a load that comes before enough aids have matched is
            // never timed.
            if (!CheckRunBenchmarks() || FitMode != FittingMode.LIVE || AutomaticallyLaunchToQuickFit() == false)
                return;

            // LaunchToQuickFitTime stays at MinValue until the first time it is recorded, so this
            // method records at most once.
            if (LaunchToQuickFitTime != DateTime.MinValue)
                return;

            IDeviceModel left = null;
            IDeviceModel right = null;

            // A side is described only if its model exists and is in live fitting; a missing side
            // leaves its slot empty, and the two slots are separated by two spaces.
            switch (communicationsManager.FittingSide)
            {
                case FittingSide.Binaural:
                    left = communicationsManager.GetDeviceModel(Side.Left);
                    right = communicationsManager.GetDeviceModel(Side.Right);
                    break;
                case FittingSide.Left:
                    left = communicationsManager.GetDeviceModel(Side.Left);
                    break;
                case FittingSide.Right:
                    right = communicationsManager.GetDeviceModel(Side.Right);
                    break;
                default:
                    break;
            }

            LaunchToQuickFitTime = DateTime.Now;

            // Once this is set, CheckSkipPatientSelection no longer skips patient selection.
            CheckLaunchToQuickFitComplete = true;

            // Report the instruments connected to QuickFit:
            string output = string.Empty;
            output += "Reading ";

            if (left != null && left.IsInLiveFitting)
            {
                output += GetConnectedInstrumentDescription(communicationsManager, Side.Left);
            }

            output += "  ";

            if (right != null && right.IsInLiveFitting)
            {
                output += GetConnectedInstrumentDescription(communicationsManager, Side.Right);
            }

            WriteToLog(output);

            // The value is the elapsed seconds as a double, for example launch at 10:00:00 and
            // screen at 10:00:12.5 gives "12.5".
            TimeSpan ts = LaunchToQuickFitTime - LaunchTime;
            WriteToLog("First Screen After Read, " + ts.TotalSeconds.ToString(System.Globalization.CultureInfo.InvariantCulture));
        }

        /// <summary>
        /// Called when QuickFit (SaveGraph screen) has finished loading the firstFittingBaseView after displaying QuickFit for Simulation
        /// Writes the simulated instruments and the time from the start of the simulation until the QuickFit screen is first displayed to the log
        /// </summary>
        private static void OnQuickFitLoadedFromSimulate()
        {
            if (!CheckRunBenchmarks() || FitMode != FittingMode.SIMULATED)
                return;

            // Report the instruments connected to QuickFit
            string output = string.Empty;
            output += "Simulating ";

            if (SimulatedLeftInstrument != null)
            {
                output += GetSimulatedInstrumentDescription(FittingSide.Left, SimulatedLeftInstrument);
            }

            output += "  ";

            if (SimulatedRightInstrument != null)
            {
                output += GetSimulatedInstrumentDescription(FittingSide.Right, SimulatedRightInstrument);
            }

            WriteToLog(output);

            // The end time is taken after the description row is built and written, so that work
            // is counted in the measured interval.
            SimulateToQuickFitTime = DateTime.Now;
            TimeSpan ts = SimulateToQuickFitTime - SimulateStartTime;
            WriteToLog("First Screen After Simulate, " + ts.TotalSeconds.ToString(System.Globalization.CultureInfo.InvariantCulture));
        }

        /// <summary>
        /// Called when QuickFit has clicked a simulation mode from Choose Side or at Launch Time with no instruments connected; starts the timer counter
        /// </summary>
        public static void StartSimulationTimer()
        {
            if (!CheckRunBenchmarks())
                return;

            // A new simulation overwrites the start time and switches the mode away from LIVE, so
            // the launch timing is dropped if it hasn't been recorded yet.
            SimulateStartTime = DateTime.Now;
            FitMode = FittingMode.SIMULATED;
        }

        /// <summary>
        /// Called when Simulation has finished simulating the instruments prior to loading the firstFittingBaseView
        /// </summary>
        /// <param name="left">Left instrument that was simulated, could be null</param>
        /// <param name="right">Right instrument that was simulated, could be null</param>
        public static void OnSimulationStarted(IMarketedHearingAidController left, IMarketedHearingAidController right)
        {
            // Instruments are kept only while a simulation timer is running; they are never
            // cleared, so a later simulation that passes null for a side clears that side.
            if (!CheckRunBenchmarks() || FitMode != FittingMode.SIMULATED)
                return;

            SimulatedLeftInstrument = left;
            SimulatedRightInstrument = right;
        }

        /// <summary>
        /// Determines if the program is in live fitting mode and the number of matched instruments is greater than or equal to the configured number
        /// </summary>
        /// <returns>TRUE if the program is in live fitting mode and the number of matched instruments is greater than or equal to the configured number, FALSE otherwise</returns>
        public static bool AutomaticallyLaunchToQuickFit()
        {
            // NumAids defaults to 2, and with a configured NumAids of 0 this is true whenever the
            // mode is LIVE.
            return MatchedAids >= NumAids && FitMode == FittingMode.LIVE;
        }

        /// <summary>
        /// Determines if the programmer type is valid to connect and counts it as a matched instrument
        /// </summary>
        /// <param name="programmerType">Current programmer type</param>
        /// <returns>true if Benchmark is running and the programmer type equals the configured programmer type, false otherwise</returns>
        public static bool IsValidWiredDevice(ProgrammerType programmerType)
        {
            if (!CheckRunBenchmarks())
                return false;

            // Every call that matches increments the counter, so the same device checked twice is
            // counted twice toward NumAids.
            if (programmerType.Name.Equals(ProgrammerTypeName))
            {
                MatchedAids++;
                return true;
            }

            return false;
        }

        /// <summary>
        /// Determines if the programmer type and the serial number are valid to connect and counts it as a matched instrument
        /// </summary>
        /// <param name="programmerType">Current programmer type</param>
        /// <param name="serialNum">Serial number of the device</param>
        /// <returns>true if Benchmark is running, the programmer type equals the configured programmer type and the serial number matches a configured one, false otherwise</returns>
        public static bool IsValidWirelessDevice(ProgrammerType programmerType, string serialNum)
        {
            if (!CheckRunBenchmarks())
                return false;

            if (!programmerType.Name.Equals(ProgrammerTypeName))
                return false;

            // We only want to process wireless devices that match the serial number
            if (serialNum.Equals(SerialNum[0]) || serialNum.Equals(SerialNum[1]))
            {
                MatchedAids++;
                return true;
            }
            else
            {
                return false;
            }

        }

        /// <summary>
        /// True while benchmarking is on and the launch-to-QuickFit row has not yet been written.
        /// </summary>
        public static bool CheckSkipPatientSelection()
        {
            return CheckRunBenchmarks() && CheckLaunchToQuickFitComplete == false;
        }

        #endregion
        #region private

        /// <summary>
        /// Descriptive string that says which instrument is connected on which side
        /// </summary>
        /// <param name="communicationsManager"></param>
        /// <param name="side"></param>
        /// <returns></returns>
        private static string GetConnectedInstrumentDescription(ICommunicationsManager communicationsManager, Side side)
        {
            string output = string.Empty;
            var deviceModel = communicationsManager.GetDeviceModel(side);
            // The row reads "side - product style matrix- id", with no comma between fields, so it
            // fills one CSV cell up to any comma that appears inside a name.
            output += $"{side} - " + $"{NGTranslationUtils.GetMarketedProductName(deviceModel.MarketedHearingAidConfiguration, deviceModel.VirtualHearingAid)} " + $"{NGTranslationUtils.GetMarketedStyleName(deviceModel.MarketedHearingAidConfiguration, deviceModel.MarketedHearingAidController.HearingAidController.VirtualHearingAid.GetFitDepth())} " + $"{deviceModel.MarketedHearingAidConfiguration.Matrix}" + "- " + $"{deviceModel.UniqueDeviceId}";

            return output;
        }

        /// <summary>
        /// Descriptive string that says which instrument is simulated on which side
        /// </summary>
        /// <param name="side"></param>
        /// <param name="marketedHearingAidController"></param>
        /// <returns></returns>
        private static string GetSimulatedInstrumentDescription(FittingSide side, IMarketedHearingAidController marketedHearingAidController)
        {
            string output = string.Empty;

            var marketedConfiguration = NGDataUtils.GetMarketedConfiguration(marketedHearingAidController.MarketedHearingAidConfigurationKey);

            output += $"{side} - " + $"{NGTranslationUtils.GetMarketedProductName(marketedConfiguration, false, false)} " + $"{NGTranslationUtils.GetMarketedStyleName(marketedConfiguration, marketedHearingAidController.HearingAidController.VirtualHearingAid.GetFitDepth())} " + $"{marketedConfiguration.Matrix}";

            return output;
        }

        //Reads configuration file for which programmer and how many number of aids are needed for automatic launch to QuickFit
        private static void ParseBenchmarkConfiguration()
        {
            // Parse the configuration setting, for example 'SpeedPort,2'
            string output = AppConfigSettings.GetAppSettingFromAnywhere("BenchmarkConfiguration");

            // A missing setting, a single value, or more than four values all fall back to
            // SpeedPort with 2 aids. For example "SpeedPort,1,ABC" sets NumAids to 1 and one
            // serial number.
            if (output == null)
            {
                ProgrammerTypeName = "SpeedPort";
                NumAids = 2;
                return;
            }

            var settings = output.Split(',');

            switch (settings.Length)
            {
                case 0:
                case 1:
                    ProgrammerTypeName = "SpeedPort";
                    NumAids = 2;
                    break;
                case 2:
                    ProgrammerTypeName = settings[0];
                    // A count that isn't an integer throws FormatException here, and nothing in
                    // this class catches it.
                    NumAids = Convert.ToInt32(settings[1], System.Globalization.CultureInfo.InvariantCulture);
                    break;
                case 3:
                    ProgrammerTypeName = settings[0];
                    NumAids = Convert.ToInt32(settings[1], System.Globalization.CultureInfo.InvariantCulture);
                    SerialNum[0] = settings[2];
                    break;
                case 4:
                    ProgrammerTypeName = settings[0];
                    NumAids = Convert.ToInt32(settings[1], System.Globalization.CultureInfo.InvariantCulture);
                    SerialNum[0] = settings[2];
                    SerialNum[1] = settings[3];
                    break;
                default:
                    ProgrammerTypeName = "SpeedPort";
                    NumAids = 2;
                    break;
            }
        }

        // Writes the message to the logging file as a comma-delimited list
        private static void WriteToLog(string message)
        {
            // The file is recreated if it was deleted mid-run. The existence check runs outside
            // the lock, so the append inside the lock is what keeps writes from interleaving.
            if (!CheckLogFileExists())
                CreateLogFile();

            lock (writeLock)
            {
                try
                {
                    // Every entry starts with a line break, so each message becomes a new CSV row;
                    // an IOException drops the row without an error.
                    File.AppendAllText(OutputFile, "\r\n" + message);
                }
                catch (IOException) { }
            }
        }

        /// <summary>
        /// When running the benchmark code, check if the benchmark flag is turned on and parse the BenchmarkConfiguration file if it is.
        /// </summary>
        /// <returns>TRUE if the MeasureBenchmarks app.config property is set to true, FALSE otherwise</returns>
        public static bool CheckRunBenchmarks()
        {
            // If the check hasn't been done yet
            if (CheckDoBenchmarking == null)
            {
                // Check if benchmarking is turned on
                bool output = CheckMeasureBenchmarksProperty();

                // If it is turned on
                if (output)
                {
                    //Parse the configuration file
                    ParseBenchmarkConfiguration();
                    // Create the log file (it does not exist yet)
                    if (!CheckLogFileExists())
                        CreateLogFile();
                }

                // Because the cached field is never set, each call rereads the setting and may
                // reparse the configuration.
                return output;
            }

            return (bool)CheckDoBenchmarking;
        }

        /// <summary>
        /// Creates a log file with the output file name
        /// </summary>
        private static void CreateLogFile()
        {
            // Dispose releases the handle right away so the AppendAllText calls that follow can
            // open the file.
            File.Create(OutputFile).Dispose();
        }

        /// <summary>
        /// Returns whether or not the log file exists
        /// </summary>
        /// <returns>true if the log file exists, false otherwise</returns>
        private static bool CheckLogFileExists()
        {
            return File.Exists(OutputFile);
        }

        /// <summary>
        /// Returns whether or not to run benchmarks based on the MeasureBenchmarks property in the app.config
        /// </summary>
        /// <returns>true if it is marked as true, false otherwise</returns>
        private static bool CheckMeasureBenchmarksProperty()
        {
            // A setting that is missing or can't be parsed counts as false.
            if (AppConfigSettings.GetAppSettingBool("MeasureBenchmarks") != null)
            {
                return (bool)AppConfigSettings.GetAppSettingBool("MeasureBenchmarks");
            }
            return false;
        }
        #endregion
    }

    /// <summary>
    /// Logging helpers that prefix messages about BLE discovery.
    /// </summary>
    internal static class BleLoggerExtensions
    {
        private const string BleDiscoveryLogPrefix = "#BLEDiscovery: ";

        public static void BleDebug(this Logger log, string message, Exception optionalException = null)
        {
            log.Debug(BleDiscoveryLogPrefix, message, optionalException);
        }

        public static void BleInfo(this Logger log, string message, Exception optionalException = null)
        {
            log.Info(BleDiscoveryLogPrefix, message, optionalException);
        }

        public static void BleWarn(this Logger log, string message, Exception optionalException = null, LogLevel minimumLevelForExceptionLogging = LogLevel.INFO)
        {
            // The exception is attached only when the logger's level is at or below the given
            // threshold, which defaults to INFO; otherwise only the message is logged.
            if (optionalException != null && log.GetLogLevel() <= minimumLevelForExceptionLogging)
            {
                log.Warn(BleDiscoveryLogPrefix, message, optionalException);
            }
            else
            {
                log.Warn(BleDiscoveryLogPrefix, message, null);
            }
        }

        public static void BleError(this Logger log, string message, Exception optionalException = null, LogLevel minimumLevelForExceptionLogging = LogLevel.INFO)
        {
            if (optionalException != null && log.GetLogLevel() <= minimumLevelForExceptionLogging)
            {
                log.Error(BleDiscoveryLogPrefix, message, optionalException);
            }
            else
            {
                log.Error(BleDiscoveryLogPrefix, message, null);
            }
        }
    }

}
