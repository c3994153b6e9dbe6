namespace PRINOZO.FCP.Protocols.Piccolo.Factories.Implementations
{
	using System;
	using System.Collections.Generic;
	using System.Linq;
	using Commands;
	using Commands.Implementations;
	using Common.ComponentFramework;
	using Common.Extensions.System;
	using Common.Logging;
    using static System.FormattableString;

	[Obsolete("Use myPiccoloProtocol.Services.Supervisor.GetCapabilitiesV1 instead.", false)]
	public class SupervisorGetServiceCapabilitiesCommandFactory : ISupervisorGetServiceCapabilitiesCommandFactory
	{
		[NeedsDependency]
		private readonly ICategorizedLogger _logger;

		#region Implementation of IHasCommandCode

		/// <summary>
		///     The numeric code used to identify this command
		/// </summary>
		public byte CommandCode { get; } = 0x05;

		#endregion

		#region Implementation of IHasCapabilityBit

		/// <summary>
		///     The object will look for its capability bit in the "device capabilities under the supervisor service" response.
		/// </summary>
		public int CapabilityBitIndex { get; } = 5;

		#endregion

		#region Implementation of ISupervisorCommandFactory

		/// <summary>
		///     Creates a new command to get the capabilities of the requested service from the device.
		/// </summary>
		/// <param name="serviceIdToQuery">The integer representation of the PiccoloServiceType to query.</param>
		/// <returns>
		///     <see cref="IPiccoloCommand" />
		/// </returns>
		public IPiccoloCommand<ISet<int>> CreateCommand(int serviceIdToQuery)
		{
			// The service id is truncated to one byte by the cast, so only values 0 to 255 reach
			// the device unchanged; 256 would be sent as 0.
			var formattedCommand = new[] {CommandCode, (byte) serviceIdToQuery};
			_logger.Debug(() => Invariant($"Creating get service capabilities supervisor command: {formattedCommand.ToHexString(" ")}."));
			// The reply is decoded into a set of integers, presumably the capability bit indices
			// the queried service reports.
			return new ExtendedPacketizationPiccoloCommandReturningSetOfInts(PiccoloServiceType.Supervisor, formattedCommand,
			                                                                 isProgrammingLockRequired: false);
		}

		#endregion
	}
}
