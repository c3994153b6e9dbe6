using System.Threading.Tasks;
using PRINOZO.Fitting.HearingAid;
using PRINOZO.CalteVo.FirmwareServices.FirmwareUpdate.Implementation.DeviceBackup;
using JetBrains.Annotations;

namespace PRINOZO.Fitting.Services.ProductUpdate.Implementation
{
	[PublicAPI]
	public static class DeviceBackupServiceFactoryExtensions
	{
		/// <summary>
		///     Creates a new device backup service object given a set of <see cref="HearingAidControllerCreationData" />.
		/// </summary>
		/// <param name="deviceBackupServiceFactory">Device backup service factory.</param>
		/// <param name="hearingAidControllerData">Destructured <see cref="HearingAidController" />.</param>
		/// <returns>An backup service for the given hearing aid controller.</returns>
		public static Task<IDeviceBackupService> CreateFromHearingAidControllerDataAsync(
			this IDeviceBackupServiceFactory deviceBackupServiceFactory,
			HearingAidControllerCreationData hearingAidControllerData)
		{
			// The logger category is the factory interface type, so backup-service logging is
			// grouped under it whichever factory implementation is used.
			var logger = hearingAidControllerData.Logger.BindCategory(typeof(IDeviceBackupServiceFactory));

			// GetOrCreate may hand back an existing service; the application cache from the
			// virtual hearing aid factory is passed so the backup service can share it.
			return deviceBackupServiceFactory.GetOrCreateAsync(
				hearingAidControllerData.FirmwareControl.GetComponent<FCP.Parameters.Interfaces.IDigitalParameterAccess>(),
				logger,
				hearingAidControllerData.VirtualHearingAidFactory.ApplicationCache);
		}
	}
}
