namespace PRINOZO.FCP.Protocols.Piccolo.Factories.Implementations.RealTime
{
	using System.Collections.Generic;
	using Commands;
	using Commands.Implementations;
	using Capabilities;

	/// <summary>
	/// Reads real-time service capabilities; it is sent on the supervisor service, not the
	/// real-time one.
	/// </summary>
	public class ReadRealTimeServiceCapabilitiesCommandFactory : Factories.RealTime.IReadRealTimeServiceCapabilitiesCommandFactory
	{
		#region Implementation of ICapabilitiesCommandFactory

		/// <summary>
		///     Used to inform clients how capabilities for this type of command should be interpreted.  In normal circumstances,
		///     this method can likely always return something like <see cref="CapabilityType.Executable" /> because the most
		///     common type of command is <see cref="CapabilityType.Bitwise" />.
		/// </summary>
		/// <returns>
		///     <see cref="T:PRINOZO.FCP.Protocols.Piccolo.Capabilities.CapabilityType" />
		/// </returns>
		public CapabilityType CapabilityType => CapabilityType.RealTime;

		#endregion

		#region Implementation of IGinkoCommandFactory

		/// <summary>
		///     The numeric code used to identify this command
		/// </summary>
		public byte CommandCode => 0x05;

		#endregion

		#region Implementation of IHasCapabilityBit

		/// <summary>
		///     The object will look for its capability bit in the "device capabilities under the supervisor service" response.
		/// </summary>
		public int CapabilityBitIndex => CommandCode;

		#endregion

		#region Implementation of ICreateCommandReturningT<ISet<int>>

		/// <summary>
		///     Prepares a command that reads the devices capabilities from the device.
		/// </summary>
		/// <returns>
		///     A command that gets device capabilities
		/// </returns>
		public IPiccoloCommand<ISet<int>> CreateCommand()
		{
			// The fixed 0x03 follows the command code, so both bytes are always 05 03.
			IReadOnlyList<byte> formattedCommand = new byte[] {CommandCode, 0x03}; //Static values required by the aid.
			return new ExtendedPacketizationPiccoloCommandReturningSetOfInts(
				PiccoloServiceType.Supervisor, formattedCommand, isProgrammingLockRequired: false);
		}

		#endregion
	}
}
