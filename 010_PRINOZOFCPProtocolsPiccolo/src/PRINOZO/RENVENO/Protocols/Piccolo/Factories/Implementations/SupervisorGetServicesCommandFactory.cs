namespace PRINOZO.FCP.Protocols.Piccolo.Factories.Implementations
{
	using System;
	using System.Collections.Generic;
	using Commands;
	using Commands.Implementations;
	using Common.ComponentFramework;
	using Common.Extensions.System;
	using Common.Logging;
	using Capabilities;
    using static System.FormattableString;

	[Obsolete("Use myPiccoloProtocol.Services.Supervisor.GetServicesV1 instead.", false)]
	public class SupervisorGetServicesCommandFactory : ISupervisorGetServicesCommandFactory
	{
		[NeedsDependency]
		private readonly ICategorizedLogger _logger;

		#region Implementation of ICapabilitiesCommandFactory

		/// <summary>
		///     Used to inform clients how capabilities for this type of command should be interpreted.  In normal circumstances,
		///     this method can likely always return something like <see cref="CapabilityType.Executable" /> because the most
		///     common type of command is <see cref="CapabilityType.Bitwise" />.
		/// </summary>
		/// <returns>
		///     <see cref="T:PRINOZO.FCP.Protocols.Piccolo.Capabilities.CapabilityType" />
		/// </returns>
		public CapabilityType CapabilityType { get; } = CapabilityType.Supervisor;

		#endregion

		#region Implementation of IHasCommandCode

		/// <summary>
		///     The numeric code used to identify this command
		/// </summary>
		public byte CommandCode { get; } = 0x04;

		#endregion

		#region Implementation of IHasCapabilityBit

		/// <summary>
		///     The object will look for its capability bit in the "device capabilities under the supervisor service" response.
		/// </summary>
		public int CapabilityBitIndex { get; } = 4;

		#endregion

		#region Implementation of ISupervisorGetServicesCommandFactory

		/// <summary>
		///     Creates a new command that reads the services from the device.
		/// </summary>
		/// <returns>
		///     <see cref="IPiccoloCommand" />
		/// </returns>
		public IPiccoloCommand<ISet<int>> CreateCommand()
		{
			// The request is the command code alone; the reply is decoded as the set of service
			// ids the device offers.
			var formattedCommand = new[] {CommandCode};
			_logger.Debug(() => Invariant($"Creating get services supervisor command: {formattedCommand.ToHexString(" ")}."));
			// No programming lock is required, as with the other supervisor queries here; the reply
			// is awaited and decoded like any other.
			return new ExtendedPacketizationPiccoloCommandReturningSetOfInts(PiccoloServiceType.Supervisor, formattedCommand,
			                                                                 isProgrammingLockRequired: false);
		}

		#endregion
	}
}
