using System;
using PRINOZO.FCP.FirmwareServices.FirmwareUpdate;
using PRINOZO.FCP.FirmwareServices.FirmwareUpdate.Implementation;
using PRINOZO.FCP.FirmwareServices.FirmwareUpdate.Implementation.Serialization.PostProcessor;
using PRINOZO.Common.ComponentFramework;
using PRINOZO.Common.Definition.FirmwareStructures;
using PRINOZO.Common.Extensions.System;
using PRINOZO.Common.Serialization.Parameters;
using PRINOZO.TeldeLia.Definition.ProductStructures;
using PRINOZO.CalteVo.FirmwareServices.FirmwareUpdate.Implementation.UpdateSteps;
using PRINOZO.VirtualFitting.HearingAid.Factory;
using PRINOZO.Fitting.HearingAid;
using JetBrains.Annotations;
using static System.FormattableString;

namespace PRINOZO.Fitting.Services.ProductUpdate.Implementation
{
	/// <summary>
	///     Creates a step used to configure a target device with you want a device to be configured after an update, if you
	///     were using full PRINOZO fitting software and imported a backup.
	/// </summary>
	[PublicAPI]
	public class FittingPostProcessingStepFactory : IFittingPostProcessingStepFactory
	{
		private readonly IPostProcessorDataProvider _postProcessorDataProvider;
		[NeedsDependency] private readonly ParameterSerializerFactory _parameterSerializerFactory;

		[NeedsDependency] private readonly HearingAidControllerCreationData _hearingAidControllerData;

		/// <summary>
		///     Initializes a new instance of the <see cref="FittingPostProcessingStepFactory" /> class.
		/// </summary>
		/// <param name="postProcessorDataProvider">A provider of post-processing data.</param>
		/// <exception cref="ArgumentNullException">Thrown if any argument is <see langword="null" />.</exception>
		public FittingPostProcessingStepFactory(IPostProcessorDataProvider postProcessorDataProvider)
		{
			_postProcessorDataProvider = postProcessorDataProvider.ThrowIfNull(nameof(postProcessorDataProvider));
		}

		#region Implementation of IFittingPostProcessingStepFactory

		/// <inheritdoc />
		public IPostProcessingStep CreatePostProcessingStep(
			IFirmwareUpdater firmwareUpdater,
			FirmwareVersion sourceFirmwareVersion,
			VirtualFitting.HearingAid.Factory.IVirtualHearingAidFactory virtualHearingAidFactory,
			IMarketedHearingAidConfiguration targetHearingAidConfiguration)
		{
			// No dependency resolution needed - virtual hearing aid factory is presumed to be valid;
			// uses regular constructor w/ checks instead of step factory convention.  That being said, this
			// class could bind direct dependency factories to the virtual hearing aid factory no problem.

			var protocolDataDirectory =
				sourceFirmwareVersion.FirmwarePlatform.ProtocolDataDirectory(
					virtualHearingAidFactory.CommonDataPath);

			// Create the target VHA using the processor path that matches the source/target in an update.
			var processorData =
				_postProcessorDataProvider
					.Load(protocolDataDirectory);

			var processorDataPath = processorData.GetCompatiblePath(
				sourceFirmwareVersion,
				firmwareUpdater.TargetFirmwareVersion);

			// An update pair with no post-processor path cannot be simulated, so step creation
			// fails here instead of during the update.
			if (processorDataPath == null)
			{
				throw new InvalidOperationException(
					Invariant(
						$"The path '{sourceFirmwareVersion}' -> '{firmwareUpdater.TargetFirmwareVersion}' does not have a post-processor path."));
			}

			// Constructed directly rather than through dependency resolution; the two injected
			// fields must already be resolved when this method is called.
			var postProcessingStep =
				new FittingPostProcessingStep(
					processorDataPath,
					firmwareUpdater,
					virtualHearingAidFactory,
					_parameterSerializerFactory,
					targetHearingAidConfiguration,
					_hearingAidControllerData);

			return postProcessingStep;
		}

		#endregion
	}
}
