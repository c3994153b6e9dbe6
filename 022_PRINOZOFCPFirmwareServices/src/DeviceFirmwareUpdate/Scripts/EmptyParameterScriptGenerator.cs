/*
 * Each call returns a new ParameterScriptPackage built with no script elements, wrapped in an
 * already completed task.
 */
using System.Threading.Tasks;

namespace PRINOZO.FCP.FirmwareServices.DeviceFirmwareUpdate.Scripts
{
	internal class EmptyParameterScriptGenerator : IParameterScriptPackageDataGenerator
	{
		public Task<IParameterScriptPackage> GetParameterScriptPackageDataAsync(bool forceRefresh = false)
		{
			IParameterScriptPackage scriptPackage = new ParameterScriptPackage();

			return Task.FromResult(scriptPackage);
		}
	}
}
