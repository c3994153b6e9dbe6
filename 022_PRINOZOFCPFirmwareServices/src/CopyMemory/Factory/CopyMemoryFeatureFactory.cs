using PRINOZO.Common.ComponentFramework;
using PRINOZO.Common.Extensions.System;
using PRINOZO.FCP.FirmwareControl.Command_Discovery;
using PRINOZO.FCP.FirmwareServices.CopyMemory.Implementation;
using PRINOZO.FCP.Protocols.SSI.Wired.Commands;
using System;

namespace PRINOZO.FCP.FirmwareServices.CopyMemory.Factory
{
	/// <summary>
	/// Factory to instantiate <see cref="CopyMemoryFeature"/>; implements <see cref="DeviceComponentFactory"/> as it uses <see cref="IDeviceContext"/>
	/// to find the <see cref="ICopyMemoryCommand"/> component used by <see cref="CopyMemoryFeature"/>
	/// </summary>
	public class CopyMemoryFeatureFactory : DeviceComponentFactory
	{
		/// <inheritdoc />
		public override Type ComponentType => typeof(CopyMemoryFeature);
		
		/// <summary>
		/// Instantiate <see cref="CopyMemoryFeature"/> using given <see cref="IDeviceContext"/>
		/// </summary>
		/// <param name="context">The context to use for activation of <see cref="CopyMemoryFeature"/></param>
		/// <returns>Instance of <see cref="CopyMemoryFeature"/></returns>
		public override object? CreateComponent(IDeviceContext context)
		{
			// The context is checked for null before its metadata provider or protocol is used.
			context.ThrowIfNull(nameof(context));

			// Metadata is resolved for the device's SSI firmware configuration version, so block
			// names depend on that version.
			var firmwareConfigurationMetadata = context.SsiMetadataProvider.GetFirmwareMetadata(
					context.SsiFirmwareConfigurationVersion,
					context.Log.BindCategory(this));

			var copyCommand = context.FirmwareProtocol.GetComponent<ICopyMemoryCommand>();

			return new CopyMemoryFeature(firmwareConfigurationMetadata, copyCommand);
		}

		/// <inheritdoc />
		public override bool IsComponentSupportedFor(IDeviceContext context)
		{
			context.ThrowIfNull(nameof(context));

			// Piccolo devices are always excluded, even when the firmware protocol reports copy
			// support.
			return context.IsPiccolo == false && context.FirmwareProtocol.IsComponentSupported<ICopyMemoryCommand>();
		}
	}
}
