/*
 * Contract for opening a NoahLink Wireless 2 programmer and returning a programmer connection,
 * which may be null. The two overloads differ only in whether the caller passes a Logger. Both
 * default to production mode and accept an optional identity resolving key collection that
 * overrides the programmer's own.
 */
using System.Threading;
using System.Threading.Tasks;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Common.Logging;
using PRINOZO.FCP.Programmers.BLE.NoahlinkWireless2.Enums;
using PRINOZO.FCP.Programmers.Connection.SecurityManager;

namespace PRINOZO.FCP.Programmers.BLE.NoahlinkWireless2
{
	public interface INoahlinkWireless2Programmer : IProgrammer
	{
		/// <summary>
		/// Overload for callers that do not pass their own logger.
		/// </summary>
		public Task<IProgrammerConnection?> OpenAsync(
			ICommonDataPath commonDataPath,
			NoahlinkWireless2Mode noahlinkWireless2Mode = NoahlinkWireless2Mode.ProductionNibelung2Mode,
			CancellationToken cancellationToken = default(CancellationToken),
			IIdentityResolvingKeyCollection? programmerIrkOverride = null);

		public Task<IProgrammerConnection?> OpenAsync(
			ICommonDataPath commonDataPath,
			Logger logger,
			NoahlinkWireless2Mode noahlinkWireless2Mode = NoahlinkWireless2Mode.ProductionNibelung2Mode,
			CancellationToken cancellationToken = default(CancellationToken),
			IIdentityResolvingKeyCollection? programmerIrkOverride = null);
	}
}
