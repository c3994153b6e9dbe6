/*
 * Builds the top-level Piccolo protocol facade and discovers which commands the connected device
 * supports. GetCapabilitiesAsync sends one batch of capability queries per service and packs the
 * position-ordered results into a PiccoloCommandCapabilities, the same kind of object the
 * constructor takes. The constructor builds all four services eagerly, sharing one command
 * processor and logger, and passes the capabilities to the real-time, supervisor and programming
 * services. The explicit internal-interface properties expose the same service objects through
 * their internal interfaces.
 */
using PRINOZO.Common.Logging;
using PRINOZO.FCP.Protocols.Piccolo.Commands;
using PRINOZO.FCP.Protocols.Piccolo.Commands.Implementations;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
	public class PiccoloProtocolServices: IPiccoloProtocolServices, IInternalPiccoloProtocolServices
    {
        private readonly IPiccoloCommandProcessor _commandProcessor;
        private readonly ICacheableCommandRegistry _commandRegistry;
        private readonly ICategorizedLogger _logger;

        public IDfuScriptService DfuScript { get; }

        /// <summary>
        /// The as cast yields null rather than throwing if the stored service does not implement
        /// the internal interface.
        /// </summary>
        IInternalDfuScriptService IInternalPiccoloProtocolServices.DfuScript { get { return DfuScript as IInternalDfuScriptService; } }

        public IProgrammingService Programming { get; }

        /// <summary>
        /// Same pattern as DfuScript: this is the same programming service object, seen through its
        /// internal interface or as null.
        /// </summary>
        IInternalProgrammingService IInternalPiccoloProtocolServices.Programming { get { return Programming as IInternalProgrammingService; } }

        public IRealTimeService RealTime { get; }

        public ISupervisorService Supervisor { get; }

        public IPiccoloCommandCapabilities Capabilities { get; }

        /// <summary>Gets the firmware protocol version in use.</summary>
        public Version ProtocolVersion { get; }

        public PiccoloProtocolServices(Version protocolVersion,
            IPiccoloCommandProcessor commandProcessor,
            IPiccoloCommandCapabilities commandCapabilities,
            ICacheableCommandRegistry commandRegistry,
            ICategorizedLogger logger,
            int maximumProgrammingServicePayloadSize)
        {
            ProtocolVersion = protocolVersion;
            _commandProcessor = commandProcessor;
            _commandRegistry = commandRegistry;
            _logger = logger;
            Capabilities = commandCapabilities;
            // DfuScript is the only service built without the capabilities object.
            DfuScript = new DfuScriptService(protocolVersion, commandProcessor, logger);
            // The programming service reads the AFS and LPI sets from commandCapabilities inside
            // its own constructor, so a null capabilities object fails here rather than on first
            // use.
            Programming = new ProgrammingService(protocolVersion, commandProcessor, commandRegistry, commandCapabilities, logger, maximumProgrammingServicePayloadSize);
            // RealTimeService also reads its capability set at construction, so the same non-null
            // requirement applies.
            RealTime = new RealTimeService(protocolVersion, commandProcessor, commandCapabilities, logger);
            Supervisor = new SupervisorService(protocolVersion, commandProcessor, commandCapabilities, logger);
        }

        public static async Task<IPiccoloCommandCapabilities> GetCapabilitiesAsync(IPiccoloCommandProcessor commandProcessor)
        {
            // Determine overall set of capabilities
            SortedDictionary<byte, List<IPiccoloCommand<ISet<int>>>> capabilityCommandsByService =
                new SortedDictionary<byte, List<IPiccoloCommand<ISet<int>>>>();

            List<IPiccoloCommand<ISet<int>>> capabilityCommands;

            capabilityCommands = new List<IPiccoloCommand<ISet<int>>>();
            // The constructor of PiccoloCommandCapabilities assumes results come back in list
            // order: command 0x01 becomes [0][0] and command 0x05 with sub-command 0x03 becomes
            // [0][1].
            capabilityCommands.Add(CreateGetCapabilitiesCommand(0x01, 0x01, null, false));
            capabilityCommands.Add(CreateGetCapabilitiesCommand(0x01, 0x05, 0x03, false));
            capabilityCommandsByService[0x01] = capabilityCommands;

            capabilityCommands = new List<IPiccoloCommand<ISet<int>>>();
            // List position here is the inner index for service 0x02. For example, 0x21 is [1][0],
            // 0x01 is [1][1], 0x14 with sub-command 0x01 is [1][9] and 0x41 is [1][15], for
            // sixteen commands in all. Inserting or reordering a command shifts every later index.
            capabilityCommands.Add(CreateGetCapabilitiesCommand(0x02, 0x21, null, false));
            capabilityCommands.Add(CreateGetCapabilitiesCommand(0x02, 0x01, null, false));
            capabilityCommands.Add(CreateGetCapabilitiesCommand(0x02, 0x11, 0x01, false));
            capabilityCommands.Add(CreateGetCapabilitiesCommand(0x02, 0x17, 0x01, false));
            capabilityCommands.Add(CreateGetCapabilitiesCommand(0x02, 0x1A, 0x01, false));
            capabilityCommands.Add(CreateGetCapabilitiesCommand(0x02, 0x18, 0x01, false));
            capabilityCommands.Add(CreateGetCapabilitiesCommand(0x02, 0x19, 0x01, false));
            capabilityCommands.Add(CreateGetCapabilitiesCommand(0x02, 0x15, 0x01, false));
            capabilityCommands.Add(CreateGetCapabilitiesCommand(0x02, 0x1B, 0x01, false));
            capabilityCommands.Add(CreateGetCapabilitiesCommand(0x02, 0x14, 0x01, false));
            capabilityCommands.Add(CreateGetCapabilitiesCommand(0x02, 0x13, 0x01, false));
            capabilityCommands.Add(CreateGetCapabilitiesCommand(0x02, 0x16, 0x01, false));
            capabilityCommands.Add(CreateGetCapabilitiesCommand(0x02, 0x1D, 0x01, false));
            capabilityCommands.Add(CreateGetCapabilitiesCommand(0x02, 0x10, 0x01, false));
            capabilityCommands.Add(CreateGetCapabilitiesCommand(0x02, 0x12, 0x01, false));
            capabilityCommands.Add(CreateGetCapabilitiesCommand(0x02, 0x41, null, false));
            capabilityCommandsByService[0x02] = capabilityCommands;


            // Each service's batch is started before any is awaited, so this method does not run
            // the batches one after another.
            List<Task<IList<ISet<int>>>> tasks = new List<Task<IList<ISet<int>>>>();
            foreach (KeyValuePair<byte, List<IPiccoloCommand<ISet<int>>>> kvPair in capabilityCommandsByService)
            {
                var task = commandProcessor.ExecuteCommandsOfSameResponseTypeAsync(kvPair.Value);
                tasks.Add(task);
            }

            // Task.WhenAll returns results in the order the tasks were added, which matches the
            // sorted key order. ConfigureAwait(false) lets the continuation run without the
            // captured context.
            return new PiccoloCommandCapabilities(await Task.WhenAll(tasks).ConfigureAwait(false));
        }

        /// <summary>
        /// The payload is the command byte, followed by the sub-command byte when one is given. For
        /// example, (0x02, 0x14, 0x01) yields [0x14, 0x01], while (0x02, 0x21, null) yields [0x21].
        /// Every call in this file passes false for the lock flag.
        /// </summary>
        private static IPiccoloCommand<ISet<int>> CreateGetCapabilitiesCommand(byte serviceId,
            byte cmdId, byte? subCmdId, bool isProgrammingLockRequired)
        {
            List<byte> cmdPayload = new List<byte>();
            cmdPayload.Add(cmdId);
            if (subCmdId != null)
            {
                cmdPayload.Add(subCmdId.Value);
            }

            // The cast to PiccoloServiceType performs no range check, since C# allows any byte
            // value to be cast to an enum.
            return new ExtendedPacketizationPiccoloCommandReturningSetOfInts(
                    (PiccoloServiceType)serviceId, cmdPayload, isProgrammingLockRequired);
        }

        internal class PiccoloCommandCapabilities: IPiccoloCommandCapabilities
        {
            /// <summary>
            /// Requires at least two outer entries, with at least two results in the first and
            /// sixteen in the second; anything shorter throws an index exception. The assignments
            /// do not follow index order, so check each index against the command lists when
            /// editing.
            /// </summary>
            public PiccoloCommandCapabilities(IList<ISet<int>>[] capabilitiesForAllServices)
            {
                SupervisorCapabilities = capabilitiesForAllServices[0][0];
                RealTimeCapabilities = capabilitiesForAllServices[0][1];
                AfsCapabilities = capabilitiesForAllServices[1][0];
                DeviceCapabilities = capabilitiesForAllServices[1][1];
                UserInterfaceCapabilities = capabilitiesForAllServices[1][14];
                NfmiCapabilities = capabilitiesForAllServices[1][9];
                SystemCapabilities = capabilitiesForAllServices[1][13];
                LpiCapabilities = capabilitiesForAllServices[1][15];
                RfCapabilities = capabilitiesForAllServices[1][10];
                ReceiverCapabilities = capabilitiesForAllServices[1][11];
                AudioCapabilities = capabilitiesForAllServices[1][2];
                DebugCapabilities = capabilitiesForAllServices[1][3];
                DeviceFirmwareUpdateCapabilities = capabilitiesForAllServices[1][4];
                EmergencyManagementCapabilities = capabilitiesForAllServices[1][5];
                EventNotificationCapabilities = capabilitiesForAllServices[1][6];
                InertialMeasurementUnitCapabilities = capabilitiesForAllServices[1][7];
                MultimodalCapabilities = capabilitiesForAllServices[1][8];
                SmartRemindersCapabilities = capabilitiesForAllServices[1][12];
            }

            public ISet<int> SupervisorCapabilities { get; private set; }

            public ISet<int> RealTimeCapabilities { get; private set; }

            public ISet<int> AfsCapabilities { get; private set; }

            public ISet<int> DeviceCapabilities { get; private set; }

            public ISet<int> UserInterfaceCapabilities { get; private set; }

            public ISet<int> NfmiCapabilities { get; private set; }

            public ISet<int> SystemCapabilities { get; private set; }

            public ISet<int> LpiCapabilities { get; private set; }

            public ISet<int> RfCapabilities { get; private set; }

            public ISet<int> ReceiverCapabilities { get; private set; }

            public ISet<int> AudioCapabilities { get; private set; }

            public ISet<int> DebugCapabilities { get; private set; }

            public ISet<int> DeviceFirmwareUpdateCapabilities { get; private set; }

            public ISet<int> EmergencyManagementCapabilities { get; private set; }

            public ISet<int> EventNotificationCapabilities { get; private set; }

            public ISet<int> InertialMeasurementUnitCapabilities { get; private set; }

            public ISet<int> MultimodalCapabilities { get; private set; }

            public ISet<int> SmartRemindersCapabilities { get; private set; }
        }
    }
}
