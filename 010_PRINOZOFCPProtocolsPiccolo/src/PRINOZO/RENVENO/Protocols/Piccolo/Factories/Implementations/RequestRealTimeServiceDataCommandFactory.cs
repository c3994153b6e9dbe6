namespace PRINOZO.FCP.Protocols.Piccolo.Factories.Implementations
{
	using System;
	using Commands;
	using Commands.Implementations;

	[Obsolete("Use myPiccoloProtocol.Services.RealTime.RequestDataV1 instead.", false)]
	public class RequestRealTimeServiceDataCommandFactory : Factories.RealTime.IRequestRealTimeServiceDataCommandFactory
	{
		#region Implementation of IHasCommandCode

		/// <summary>
		///     The numeric code used to identify this command
		/// </summary>
		public byte CommandCode => 0x02;

		#endregion

		#region Implementation of IHasCapabilityBit

		/// <summary>
		///     The object will look for its capability bit in the "device capabilities under the supervisor service" response.
		/// </summary>
		public int CapabilityBitIndex => 2;

		#endregion

		#region Implementation of IRequestRealTimeServiceDataCommandFactory

		/// <summary>
		///     Creates a new request real time service data command.
		/// </summary>
		/// <returns>
		///     <see cref="IPiccoloCommand" />
		/// </returns>
		public IPiccoloCommand CreateCommand()
		{
			// The request is the command code alone with no parameters, sent on the real-time
			// service and flagged to require a response.
			var commandBytes = new[] { CommandCode };
			return new PiccoloCommand(PiccoloServiceType.RealTime, commandBytes, true);
		}

		#endregion
	}
}
