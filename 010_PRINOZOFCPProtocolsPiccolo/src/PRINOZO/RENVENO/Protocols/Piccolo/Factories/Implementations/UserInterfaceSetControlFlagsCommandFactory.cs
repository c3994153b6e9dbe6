using PRINOZO.FCP.Protocols.Piccolo.Factories.Device.UserInterface;
namespace PRINOZO.FCP.Protocols.Piccolo.Factories.Implementations
{
	using System;
	using Commands;
	using Commands.Implementations;
	using Common.Extensions.System;
	using Device.UserInterface;

	[Obsolete("Use myPiccoloProtocol.Services.Programming.Device.UserInterface.SetControlFlagsV1a instead.", false)]
	public class UserInterfaceSetControlFlagsCommandFactory : DeviceSubCommandFactory, IUserInterfaceSetControlFlagsCommandFactory
	{
		#region Overrides of DeviceSubCommandFactory

		/// <summary>
		///     The code used to identify the command.
		/// </summary>
		public override byte CommandCode { get; } = 0x04;

		/// <summary>
		///     The object will look for its capability bit in the "device capabilities under the supervisor service" response.
		/// </summary>
		public override int CapabilityBitIndex { get; } = 4;

		/// <summary>
		///     The most appropriate device command type for this command.
		/// </summary>
		protected override DeviceCommandType CommandType { get; } = DeviceCommandType.UserInterface;

		#endregion

		#region Implementation of IUserInterfaceSetControlFlagsCommandFactory

		/// <summary>
		///     Creates a new command to set the control flags in the user interface service.
		/// </summary>
		/// <param name="setCommandFlagsToOne">
		///     True will only set the flags for the bits that you've specified.  False will also clear
		///     bits that you did not specify.
		/// </param>
		/// <param name="controlFlags">The flags to set.</param>
		/// <returns>
		///     <see cref="IPiccoloCommand" />
		/// </returns>
		public IPiccoloCommand<INullResponse> CreateCommand(bool setCommandFlagsToOne, UserInterfaceGetSetControlFlags controlFlags)
		{
			// Same payload layout as the receiver variant: a leading 0x03, the set/clear selector,
			// then the 16-bit flags in big-endian order.
			const byte sendUserInputCommand = 0x03;
			// Unlike the receiver factory, the flags are cast without sanitizing, so every bit of
			// the value is sent.
			var incomingBitFlags = (UInt16) controlFlags;
			var commandBytes = new[]
			                   {
				                   sendUserInputCommand, Convert.ToByte(setCommandFlagsToOne), incomingBitFlags.HighByte(),
				                   incomingBitFlags.LowByte()
			                   };
			// A response is required, so a missing reply will be treated as a failure rather than
			// ignored.
			return new ExtendedPacketizationPiccoloCommandWithNullResponse(
				PiccoloServiceType.Programming, GetSubCommandBytes(commandBytes), isProgrammingLockRequired: true);
		}

		#endregion
	}
}
