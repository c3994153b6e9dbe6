using System;
using System.Threading.Tasks;
using PRINOZO.Common.EAModel;
using PRINOZO.Common.Extensions.System;
using PRINOZO.FCP.FirmwareServices.FirmwareUpdate;
using PRINOZO.FCP.FirmwareServices.FirmwareUpdate.Implementation.UpdateSteps;
using PRINOZO.CalteVo.FirmwareServices.FirmwareUpdate.Implementation.UpdateSteps;
using JetBrains.Annotations;

namespace PRINOZO.Fitting.Services.ProductUpdate.Implementation
{
	/// <summary>
	///     An <see cref="IElectroAcousticModelCreatingStep" /> that returns an already available electro-acoustic model;
	///     useful for injecting a cached model instance.
	/// </summary>
	[PublicAPI]
	public class FittingElectroAcousticModelCreatingStep : FirmwareUpdateStepBase, IElectroAcousticModelCreatingStep
	{
		/// <summary>
		/// Never null; the constructor rejects null.
		/// </summary>
		private readonly IElectroAcousticModel _electroAcousticModel;

		/// <summary>
		///     Initializes a new instance of the <see cref="FittingElectroAcousticModelCreatingStep" /> class.
		/// </summary>
		/// <param name="electroAcousticModel">An electro-acoustic model.</param>
		/// <exception cref="ArgumentNullException"><paramref name="electroAcousticModel" /> is <see langword="null" />.</exception>
		public FittingElectroAcousticModelCreatingStep(IElectroAcousticModel electroAcousticModel)
		{
			_electroAcousticModel = electroAcousticModel.ThrowIfNull(nameof(electroAcousticModel));
		}

		#region Implementation of FirmwareUpdate.IElectroAcousticModelCreatingStep

		/// <inheritdoc />
		public override bool CanBeSkippedOnRecovery { get; }


		/// <inheritdoc />
		public override Task ExecuteStepAsync(IFirmwareUpdateState updateState)
		{
			// Nothing to do at execution time because the model is supplied up front.
			return Task.CompletedTask;
		}


		/// <inheritdoc />
		public Task<IElectroAcousticModel> GetTargetElectroAcousticModelAsync()
		{
			return Task.FromResult(_electroAcousticModel);
		}

		#endregion
	}
}
