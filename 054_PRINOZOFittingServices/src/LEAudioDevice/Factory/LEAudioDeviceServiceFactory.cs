/*
 * Decides whether the LE audio device service can be built for a fitting context, and then builds
 * it. Support needs two things: a firmware platform at least at Gemini2, and an
 * IAccessoriesLEAudioFeature among the context's features. CreateComponent looks that feature up
 * again and passes it on, cast to ILEAudioDeviceServiceAccess. It also passes the RF event manager
 * and the two delete commands taken from the Piccolo protocol.
 */
using PRINOZO.Common.Definition.FirmwareStructures;
using PRINOZO.Common.Logging;
using System;
using System.Linq;
using PRINOZO.Fitting.Services.Framework;
using PRINOZO.Fitting.Services.LEAudioDevice.Implementation;
using PRINOZO.VirtualFitting.Features.Accessories.LEAudio;
using PRINOZO.VirtualFitting.Features.Framework;

namespace PRINOZO.Fitting.Services.LEAudioDevice.Factory
{
	public class LEAudioDeviceServiceFactory: FittingServiceFactory
	{
		public override Type ComponentType { get; } = typeof(ILEAudioDeviceService);

		public override bool IsComponentSupportedFor(FittingServiceFactoryContext context)
		{
			var accessoriesLEAudioFeature = context.VirtualFittingFeatures
				.FirstOrDefault(feature => feature is IAccessoriesLEAudioFeature);

			return context.FirmwareConfigurationVersion.FirmwarePlatform
				       .IsAtLeast(FirmwarePlatform.Gemini2) && accessoriesLEAudioFeature != null;
		}

		public override object CreateComponent(FittingServiceFactoryContext context)
		{
			var logger = context.Logger.BindCategory(ComponentType);

			var accessoriesLEAudioFeature = (IAccessoriesLEAudioFeature)context.VirtualFittingFeatures.FirstOrDefault
				(service => service is IAccessoriesLEAudioFeature);

			if (accessoriesLEAudioFeature == null)
			{
				throw new InvalidOperationException($"The {nameof(ILEAudioDeviceService)} requires the {nameof(IAccessoriesLEAudioFeature)} to be present.  Please check your Factories or the Melverex data which dictates if the {nameof(IAccessoriesLEAudioFeature)} gets created.");
			}

			// When PiccoloProtocol is null, the event manager and both commands are passed as
			// null. The service is still built, but it cannot subscribe to list events and its
			// remove methods return false.
			return new LEAudioDeviceService(
				accessoriesLEAudioFeature as ILEAudioDeviceServiceAccess,
				context.PiccoloProtocol?.SubscriptionManager.Rf,
				context.PiccoloProtocol?.Services.Programming.Device.RF.DeleteBroadcastDeviceV1,
				context.PiccoloProtocol?.Services.Programming.Device.RF.DeleteBondedDeviceV1,
                logger);
		}
	}
}
