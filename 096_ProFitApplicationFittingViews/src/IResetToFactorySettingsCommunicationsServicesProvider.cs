using ProFit.Framework.Communications.FittingInterfacesAndTypes;
using ProFit.Framework.Communications.Interfaces;
using ProFit.Framework.Communications.TasksAndTaskRunner;
using ProFit.Framework.Communications.TasksAndTaskRunner.Tasks;
using ProFit.Framework.Components;

namespace ProFit.Application.FittingViews
{
	/// <summary>
	/// Provides the services necessary to reset a hearing correction device to its factory settings
	/// </summary>
	public interface IResetToFactorySettingsCommunicationsServicesProvider
	{
		/// <summary>
		/// All members except the task runner are per side, so a reset is built and checked for
		/// each side on its own.
		/// </summary>
		IReadOnlyPair<ISideConnectionStatusServices> ConnectionStatusServices { get; }
		IReadOnlyPair<IAidDiscoveryData> AidDiscoveryData { get; }
		/// <summary>
		/// Takes a single side; the task is then run through TaskRunner.
		/// </summary>
		TaskResetToFactorySettings GetResetToFactorySettingsTaskForSide(FittingSide singleSide);
		ICommunicationsTaskRunner TaskRunner { get; }
	}
}
