namespace PRINOZO.FCP.Protocols.Piccolo.Factories.Implementations
{
	using System;
	using Commands;
	using Commands.Implementations;
	using Common.ComponentFramework;
	using Common.Logging;
	using Common.Extensions.System;
    using static System.FormattableString;

	[Obsolete("Use myPiccoloProtocol.Services.Supervisor.ResetServicesV1 instead.", false)]
	public class SupervisorResetServicesCommandFactory : ISupervisorResetServicesCommandFactory
	{
		[NeedsDependency]
		private readonly ICategorizedLogger _logger;

		#region Implementation of IHasCapabilityBit

		/// <summary>
		///     The object will look for its capability bit in the "device capabilities under the supervisor service" response.
		/// </summary>
		public int CapabilityBitIndex { get; } = 3;

		#endregion

		#region Implementation of ISupervisorResetServicesCommandFactory

		/// <summary>
		///     The numeric code used to identify this command
		/// </summary>
		public byte CommandCode { get; } = 0x03;

		/// <summary>
		///     Creates a new command to reset all services.
		/// </summary>
		/// <returns>
		///     <see cref="IPiccoloCommand" />
		/// </returns>
		public IPiccoloCommand<INullResponse> CreateCommand()
		{
			// The reset request carries no service id; it is the command code alone sent on the
			// supervisor service.
			var formattedCommand = new[] {CommandCode};
			_logger.Debug(() => Invariant($"Creating reset services supervisor command: {formattedCommand.ToHexString(" ")}."));
			// No response is required, so callers cannot rely on a reply to confirm the reset.
			return new ExtendedPacketizationPiccoloCommandWithNullResponse(
				PiccoloServiceType.Supervisor, formattedCommand, isProgrammingLockRequired: false);
		}

		#endregion
	}
}
