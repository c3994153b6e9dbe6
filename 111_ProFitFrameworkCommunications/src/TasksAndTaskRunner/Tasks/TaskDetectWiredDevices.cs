/*
 * Discovers the wired device on the programmer channel for the task's side and returns it. Left
 * and Right map to their wired channels, and any other side maps to DeviceAddress.None. The task
 * returns null, without contacting the programmer, when the side is not Left or Right or when no
 * programmer connection exists.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.FCP.Programmers;

namespace ProFit.Framework.Communications.TasksAndTaskRunner.Tasks
{
    public class TaskDetectWiredDevices : CommunicationsTask<IProgrammableDevice>
	{
		private readonly DeviceAddress _wiredDeviceSide;

        public TaskDetectWiredDevices(Side side) : base(side)
        {
            switch (side)
            {
                case Side.Left:
                    _wiredDeviceSide = WiredAddresses.LeftChannel;
                    break;
                case Side.Right:
                    _wiredDeviceSide = WiredAddresses.RightChannel;
                    break;
                default:
                    _wiredDeviceSide = DeviceAddress.None;
                    break;
            }
        }

		protected override async Task<IProgrammableDevice> ExecuteTaskImplAsync(
			ICommunicationsTaskDataProvider taskDataProvider,
			CancellationToken cancellationToken)
		{
			var programmerConnection = taskDataProvider.ProgrammerConnection;
            // Both guards have to pass before discovery runs, and discovery receives the
            // cancellation token.
            if (programmerConnection != null && _wiredDeviceSide != DeviceAddress.None)
            {
                return await programmerConnection.DiscoverDeviceAsync(_wiredDeviceSide,
                    cancellationToken: cancellationToken).ConfigureAwait(false);
            }

            return null;
		}

		public override bool IsWriteTask => false;
	}
}
