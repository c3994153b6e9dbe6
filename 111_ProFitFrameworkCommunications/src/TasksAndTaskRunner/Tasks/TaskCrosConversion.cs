/*
 * Sets the CROS device type of one side's aid through the firmware service. It then refreshes the
 * device model's marketed hearing aid configuration so that later reads see the new type.
 */
using PRINOZO.Common.ComponentFramework.Data;
using System;
using System.Threading;
using System.Threading.Tasks;

namespace ProFit.Framework.Communications.TasksAndTaskRunner.Tasks
{
	public class TaskCrosConversion : CommunicationsTask
	{
		public CrosDeviceType CrosDeviceType { get; }

		public TaskCrosConversion(Side side, CrosDeviceType crosDeviceType) : base(side)
		{
			CrosDeviceType = crosDeviceType;
		}

		protected override async Task ExecuteTaskImplAsync(ICommunicationsTaskDataProvider taskDataProvider, CancellationToken cancellationToken)
		{
			var firmwareControl = taskDataProvider.GetFirmwareControl(Side);
			var crosDeviceTypeAccess = firmwareControl.GetComponent<PRINOZO.CalteVo.FirmwareServices.CROS.ICrosDeviceTypeAccess>();

			// The outcome of this Try call is not inspected; the refresh runs next unless the call
			// throws.
			await crosDeviceTypeAccess.TrySetCrosDeviceTypeAsync(CrosDeviceType).ConfigureAwait(false);

			var deviceModel = taskDataProvider.GetDeviceModel(Side);
			await deviceModel.GetDeviceModelComponent<Interfaces.IManageHearingAidController>().RefreshMarketedHearingAidConfigurationAsync().ConfigureAwait(false);
		}

		/// <summary>
		/// Marked as a write task because it changes the device type on the aid.
		/// </summary>
		public override bool IsWriteTask => true;
	}
}
