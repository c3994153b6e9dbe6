/*
 * Wraps a fixed collection of parameter script elements in a parameter script package. Each call
 * builds a new ParameterScriptPackage from the same stored collection and returns it as an already
 * completed task.
 */
using System.Collections.Generic;
using System.Threading.Tasks;

using PRINOZO.Common.Extensions.System;
using PRINOZO.FCP.FirmwareServices.DeviceFirmwareUpdate.Scripts.ScriptElements;

namespace PRINOZO.FCP.FirmwareServices.DeviceFirmwareUpdate.Scripts
{
	internal class ArbitraryScriptElementCollectionScriptDataGenerator : IParameterScriptPackageDataGenerator
	{
		private readonly IReadOnlyCollection<IParameterScriptElement> _scriptElements;

		public ArbitraryScriptElementCollectionScriptDataGenerator(
			IReadOnlyCollection<IParameterScriptElement> scriptElements)
		{
			// A null collection is rejected here at construction, so
			// GetParameterScriptPackageDataAsync never builds a package from null.
			_scriptElements = scriptElements.ThrowIfNull(nameof(scriptElements));
		}

		public Task<IParameterScriptPackage> GetParameterScriptPackageDataAsync(bool forceRefresh = false)
		{
			IParameterScriptPackage scriptPackage = new ParameterScriptPackage(_scriptElements);

			return Task.FromResult(scriptPackage);
		}
	}
}
