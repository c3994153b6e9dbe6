using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Common.Extensions.System;
using PRINOZO.Common.Logging;
using PRINOZO.FCP.FirmwareControl;
using ProFit.Framework.Communications.Connection;
using System;
using System.Threading;
using System.Threading.Tasks;

namespace ProFit.Framework.Communications.TasksAndTaskRunner.Tasks
{
    /// <summary>
    /// Creates a basic IDeviceFirmwareControl which is simple but sufficient for device discovery, reading parameters from static storage,
    /// reading device data, and starting a DFU. The IDeviceFirmwareControl is not capable of actual parameter access to live memory locations
    /// and not guaranteed to succeed retrieving ComponentIndices.
    /// </summary>
    public class TaskCreateFirmwareControlOnly : CommunicationsTask
    {
        private readonly IProFitDeviceConnection _connection;

        public TaskCreateFirmwareControlOnly(Side side, IProFitDeviceConnection connection) : base(side)
        {
            // A missing connection fails at construction rather than when the task runs.
            _connection = connection.ThrowIfNull(nameof(connection));
        }

        public IFirmwareControl FirmwareControl { get; private set; }

        protected override async Task ExecuteTaskImplAsync(ICommunicationsTaskDataProvider taskDataProvider, CancellationToken cancellationToken)
        {
            FirmwareControl = await new DeviceFirmwareControlLoader(_connection.ProgrammerConnection, cancellationToken).LoadGenericFirmwareControlAsync().ConfigureAwait(false);
        }

        public override bool IsWriteTask => false;
    }
}
