/*
 * Supplies a new firmware update failure detector as a device component for every device whose
 * firmware protocol is not a Piccolo protocol, logging each creation.
 */
using PRINOZO.FCP.FirmwareControl.Command_Discovery;
using PRINOZO.FCP.FirmwareServices.FirmwareUpdate.Implementation;
using PRINOZO.FCP.Protocols.Piccolo;

namespace PRINOZO.FCP.FirmwareServices.FirmwareUpdate.Factory
{
	/// <summary>
	/// Factory for creating <see cref="IFirmwareUpdateFailureDetector"/>
	/// </summary>
	/// <seealso cref="IDeviceComponentFactory" />
	public class NonRecoverableFirmwareUpdateFactory : DeviceComponentFactory
	{
		/// <inheritdoc />
		public override bool IsComponentSupportedFor(IDeviceContext context)
		{
			// Devices on a Piccolo protocol get no detector; a null protocol still counts as
			// supported.
			return !(context.FirmwareProtocol is IPiccoloProtocol);
		}

		/// <inheritdoc />
		public override object CreateComponent(IDeviceContext context)
		{
			context.Log.Info(ComponentType.ToString(), "Creating firmware update failure detector.");
			// Each call returns a fresh detector; nothing is cached between devices.
			return new FirmwareUpdateFailureDetector();
		}

		/// <inheritdoc />
		public override System.Type ComponentType { get; } = typeof(IFirmwareUpdateFailureDetector);
	}
}
