/*
 * Contract for setting a programmer's left and right LEDs together.
 */
using System.Threading;
using System.Threading.Tasks;
using PRINOZO.FCP.Programmers.UserInterface;

namespace PRINOZO.FCP.Programmers.BLE.NoahlinkWirelessBase.Interfaces
{
	public interface INibelungLedControl
	{
		/// <summary>
		/// Either side's pattern may be null.
		/// </summary>
		public Task SetLedsAsync(
			ProgrammerLedPattern? left,
			ProgrammerLedPattern? right,
			CancellationToken cancellationToken);
	}
}
