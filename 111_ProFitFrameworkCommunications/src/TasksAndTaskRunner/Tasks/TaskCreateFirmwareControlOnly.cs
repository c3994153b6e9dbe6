using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Common.Extensions.System;
using PRINOZO.Common.Logging;
using PRINOZO.Common.Serialization.Parameters.Compiled;
using PRINOZO.FCP.FirmwareControl;
using PRINOZO.FCP.Parameters.LogicalAccess;
using PRINOZO.TeldeLia.ComponentFramework.Data;
using ProFit.Framework.Components;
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
            // No fitting session: the aid is not put into programming mode.
            FirmwareControl = await FirmwareControlFactory.Common.CreateFirmwareControlAsync(_connection.Protocol, CompiledParameterSerializerFactory.Common, false, null,
                LogicalParameterAccessFactory.Common, ZenrovioWritableDataPath.CommonInstance, TeldeLiaDataPath.CommonInstance).ConfigureAwait(false);
        }

        public override bool IsWriteTask => false;
    }
}
