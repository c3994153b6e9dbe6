/*
 * Declares what callers use for a proxy connection: a connected flag, async getters for each
 * device's proxy, a listing of wired NoahLink programmers, and closing the connection.
 */
using PRINOZO.Common.NetProxyInterface.Commands;
using PRINOZO.Common.NetProxyInterface.Speedport.Client;
using PRINOZO.FCP.Programmers.HiPro.Wrapper;
using PRINOZO.FCP.Programmers.NoahLinkWired;
using PRINOZO.VirtualFitting.Services.TargetGeneration;
using System.Threading.Tasks;

namespace PRINOZO.Common.NetProxyInterface.Client
{
	public interface IDotNetProxy
	{
		#region Properties
		bool IsConnected { get; }
		#endregion Properties

		#region Speedport Methods
		Task<ISpeedportProxy> GetSpeedportAsync();
		#endregion Speedport Methods

		#region NoahLink Methods
		Task<NoahLinkWiredProgrammerInfo[]> EnumerateNoahlinkWiredProgrammersAsync();

		Task<INoahLinkI2C2Controller> GetNoahLinkWiredLeftControllerAsync();

		/// <summary>
		/// The left and right NoahLink controllers each have their own get and clear pair, and the
		/// clear methods run synchronously.
		/// </summary>
		void ClearNoahLinkWiredLeftController();

		Task<INoahLinkI2C2Controller> GetNoahLinkWiredRightControllerAsync();

		void ClearNoahLinkWiredRightController();
		#endregion NoahLink Methods

		#region Dslio Methods
		Task<IDslioManagedWrapper> GetDslioWrapperAsync();
		#endregion Dslio Methods

		#region HiPro Methods
		Task<IHiProWrapper> GetHiProAsync();
		#endregion HiPro Methods

		#region General Methods
		void CloseConnection();
		#endregion General Methods
	}
}
