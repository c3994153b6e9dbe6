/*
 * Builds the firmware-update step that supplies the target electro-acoustic model. When a model
 * was injected, it is wrapped directly. Otherwise a device backup service is obtained from the
 * controller data, the firmware configuration version is read from the device, and a new
 * ElectroAcousticModelCreatingStep is built and handed its remaining dependencies. The fields
 * marked for dependency injection must be filled before GetModelCreatingStepAsync is called.
 */
using System;
using System.Threading.Tasks;
using PRINOZO.Common.ComponentFramework;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Common.DataAccess;
using PRINOZO.Common.Definition.FirmwareStructures;
using PRINOZO.Common.EAModel;
using PRINOZO.Common.Extensions.System;
using PRINOZO.Common.Logging;
using PRINOZO.FCP.Protocols.Commands;
using PRINOZO.Fitting.HearingAid;
using PRINOZO.TeldeLia.EAModel.Inputs.Factory;
using PRINOZO.CalteVo.FirmwareServices.FirmwareUpdate.Implementation.DeviceBackup;
using PRINOZO.CalteVo.FirmwareServices.FirmwareUpdate.Implementation.UpdateSteps;
using JetBrains.Annotations;

namespace PRINOZO.Fitting.Services.ProductUpdate.Implementation
{
	/// <summary>
	///     Instantiates an <see cref="IElectroAcousticModelCreatingStep" /> that obtains the target electro-acoustic model
	///     from a target device.
	/// </summary>
	[PublicAPI]
	public class ElectroAcousticModelCreatingStepFactory : IElectroAcousticModelCreatingStepFactory
	{
		[NeedsDependency] private readonly ICommonDataPath _commonDataPath;
		/// <summary>
		/// Optional; when present, it lets GetModelCreatingStepAsync skip the backup service and
		/// all device access.
		/// </summary>
		[NeedsDependency(Required = false)] private readonly IElectroAcousticModel _electroAcousticModel;

		[SubMembersNeedDependencies] private readonly IDeviceBackupServiceFactory _deviceBackupServiceFactory;

		[NeedsDependency] private readonly HearingAidControllerCreationData _hearingAidControllerData;

		/// <summary>
		///     Initializes a new instance of the <see cref="ElectroAcousticModelCreatingStepFactory" /> class.
		/// </summary>
		/// <param name="deviceBackupServiceFactory">The device backup service factory.</param>
		/// <exception cref="ArgumentNullException"><paramref name="deviceBackupServiceFactory" /> is <see langword="null" />.</exception>
		public ElectroAcousticModelCreatingStepFactory(IDeviceBackupServiceFactory deviceBackupServiceFactory)
		{
			_deviceBackupServiceFactory = deviceBackupServiceFactory.ThrowIfNull(nameof(deviceBackupServiceFactory));
		}
		#region Implementation of FirmwareUpdate.IElectroAcousticModelCreatingStepFactory

		/// <inheritdoc />
		public async Task<IElectroAcousticModelCreatingStep> GetModelCreatingStepAsync()
		{
			//-------------------------------------------------
			// Shortcut
			if (_electroAcousticModel != null)
			{
				// Returns a step that reports this model as the target model and does no work when
				// executed.
				return new FittingElectroAcousticModelCreatingStep(_electroAcousticModel);
			}

			//-------------------------------------------------
			// Resolve dependencies
			var deviceBackupService =
				await _deviceBackupServiceFactory
					.CreateFromHearingAidControllerDataAsync(_hearingAidControllerData)
					.ConfigureAwait(false);

			// Uses forceRead: true so the version is read again rather than reused, and the step
			// targets the configuration currently on the device.
			var targetFirmwareConfigurationVersion =
				_hearingAidControllerData
					.FirmwareControl
					.GetComponent<IFirmwareConfigurationCommand>()
					.GetFirmwareConfigurationVersion(forceRead: true);

			var step = new ElectroAcousticModelCreatingStep(
					new DefaultModelInputFactory(_hearingAidControllerData.DataAccess),
					targetFirmwareConfigurationVersion, _hearingAidControllerData.ModelDiscoveryMechanism);

			// Supplies the step's remaining dependencies: the backup service, the common data path
			// and a logger bound to the step's own category.
			DependencyResolver.ResolveSingle(
				step,
				new object[]
				{
					deviceBackupService,
					_commonDataPath,
					_hearingAidControllerData.Logger.BindCategory("ElectroAcousticModelCreatingStep")
				});

			return step;
		}

		#endregion
	}
}
