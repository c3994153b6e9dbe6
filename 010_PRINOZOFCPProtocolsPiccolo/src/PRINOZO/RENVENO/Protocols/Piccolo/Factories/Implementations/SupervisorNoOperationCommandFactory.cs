namespace PRINOZO.FCP.Protocols.Piccolo.Factories.Implementations
{
	using System;
	using Commands;
	using Commands.Implementations;
	using Common.ComponentFramework;
	using Common.Logging;
    using Common.Extensions.System;
    using static System.FormattableString;

	/// <summary>
	/// Legacy factory for the supervisor no-operation command, whose only payload is the command
	/// code.
	/// </summary>
	[Obsolete("Use myPiccoloProtocol.Services.Supervisor.NoOpV1 instead.", false)]
	public class SupervisorNoOperationCommandFactory : ISupervisorNoOperationCommandFactory
	{
		[NeedsDependency]
		private readonly ICategorizedLogger _logger;

		#region Implementation of IHasCommandCode

		/// <summary>
		///     The numeric code used to identify this command
		/// </summary>
		public byte CommandCode { get; }

		#endregion

		#region Implementation of IHasCapabilityBit

		/// <summary>
		///     The object will look for its capability bit in the "device capabilities under the supervisor service" response.
		/// </summary>
		public int CapabilityBitIndex { get; }

		#endregion

		#region Implementation of ISupervisorNoOperationCommandFactory

		/// <summary>
		///     Creates a new command that executes no operation on the aid.
		/// </summary>
		/// <returns>
		///     <see cref="IPiccoloCommand" />
		/// </returns>
		public IPiccoloCommand<INullResponse> CreateCommand()
		{
			// CommandCode and CapabilityBitIndex have no initializer here, so they hold the
			// default zero unless set elsewhere.
			var formattedCommand = new[] {CommandCode};
			_logger.Debug(() => Invariant($"Creating no operation command: {formattedCommand.ToHexString(" ")}."));
			return new ExtendedPacketizationPiccoloCommandWithNullResponse(
				PiccoloServiceType.Supervisor, formattedCommand, isProgrammingLockRequired: false);
		}

		#endregion
	}
}
