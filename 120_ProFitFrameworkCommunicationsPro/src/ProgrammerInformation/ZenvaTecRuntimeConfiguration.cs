using System;
using System.Collections.Specialized;
using ProFit.Framework.Configuration;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.FCP.Programmers.BLE.ZenvaTec.Enums;

namespace ProFit.Framework.Communications.ProgrammerManagement.ProgrammerInformation
{
    /// <summary>
    /// Specifies the data to be used when running ProFit and connecting with a programmer
    /// </summary>
    public class ZenvaTecRuntimeConfiguration : ProgrammerRuntimeConfiguration
    {
        /// <summary>
        /// The token command line argument keys for A1 programmer peerid used in ProFit
        /// </summary>
        private const string A1P_PEERID_ARGUMENT_TOKEN = "peerid";

        /// <summary>
        /// Key to turn the A1 programmer on for all manufacturers
        /// </summary>
        public const string SETTING_ENABLE_A1P_FOR_ALL_MFG = "EnableA1PForAllMfg";

        /// <summary>
        /// Key to set the A1 SDK environment
        /// </summary>
        private const string SETTING_A1P_ENVIRONMENT = "ZenvaTecProgrammerEnvironment";

        /// <summary>
        /// Key to set the A1 Id, bypassing the id generated internally by the SDK
        /// </summary>
        private const string SETTING_A1PID = "A1PID";

        /// <inheritdoc />
        public ZenvaTecRuntimeConfiguration(ICommonDataPath commonDataPath, StringDictionary commandLineArguments)
            : base(commonDataPath)
        {
            // A peer ID on the command line means the remote partner mode, and it wins over the
            // A1PID app setting.
            var peerId = commandLineArguments[A1P_PEERID_ARGUMENT_TOKEN];

            // If the environment setting is missing or not a valid enum name, Environment keeps
            // its default enum value.
            if (Enum.TryParse(AppConfigSettings.GetAppSettingFromAnywhere(SETTING_A1P_ENVIRONMENT), out ZenvaTecEnvironment environment))
            {
                Environment = environment;
            }

            // An empty argument counts as absent, but a whitespace-only argument still switches to
            // Remote mode.
            if (!string.IsNullOrEmpty(peerId))
            {
                Mode = ZenvaTecMode.Remote;
                PeerId = peerId;
            }
            else
            {
                // In this branch Mode is not assigned, so it keeps its default enum value.
                var peerIdSetting = AppConfigSettings.GetAppSettingFromAnywhere(SETTING_A1PID);
                PeerId = string.IsNullOrWhiteSpace(peerIdSetting) ? null : peerIdSetting;
            }
        }

        /// <summary>
        /// Creates a new instance of an <see cref="ZenvaTecRuntimeConfiguration"/>
        /// </summary>
        /// <param name="commonDataPath"><inheritdoc /></param>
        /// <param name="mode"><inheritdoc cref="Mode"/></param>
        /// <param name="peerId"><inheritdoc cref="PeerId"/></param>
        /// <param name="environment"><inheritdoc cref="Environment"/></param>
        public ZenvaTecRuntimeConfiguration(ICommonDataPath commonDataPath, ZenvaTecMode mode = ZenvaTecMode.Local, string? peerId = null, ZenvaTecEnvironment environment = ZenvaTecEnvironment.Production) : base(commonDataPath)
        {
            // Nothing is validated here; a Remote mode with a null PeerId is accepted as given.
            Mode = mode;
            PeerId = peerId;
            Environment = environment;
        }

        /// <summary>
        /// The operating mode of the A1 programmer.
        /// </summary>
        public ZenvaTecMode Mode { get; }

        /// <summary>
        /// The peer ID of the client based on whether the A1 programmer has created Id's using the performAuth flag or not. This can be set by the countries if the Id needs to be generated using the performAuth as per your use case, if not disable performAuth from the firmware side and the SDK will auto-generate
        /// an id and store it into the directory
        /// </summary>
        public string? PeerId { get; }

        /// <summary>
        /// The A1 SDK environment. For now Prod and Qa is supported
        /// </summary>
        public ZenvaTecEnvironment Environment { get; }
    }
}
