/*
 * Builds, for a given interface version, an object that pairs that version's firmware metadata
 * with element-definition storage. The constructor fills in defaults for the optional element
 * factory, version and cache. It then creates one definition-state provider. Every later call
 * shares that provider and wraps it in fresh storage keyed to the requested version.
 */
using System;
using PRINOZO.Common.ComponentFramework.Utils;
using PRINOZO.Common.Definition.FirmwareStructures;
using PRINOZO.Common.Extensions.System;
using PRINOZO.Common.Logging;
using PRINOZO.Common.Parameters.FirmwareMetadataProvider;
using PRINOZO.Common.Parameters.LogicalDefinitions;
using PRINOZO.Common.Parameters.Utilities;

namespace PRINOZO.FCP.FirmwareServices.DeviceFirmwareUpdate.Scripts
{
	public class LogicalParameterDefinitionAndInstantiationFactory
		: ILogicalParameterDefinitionAndInstantiationFactory
	{
		private readonly ILogicalFirmwareMetadataProvider _firmwareMetadataProvider;
		private readonly ICategorizedLogger _log;
		private readonly IFirmwareDefinitionStateProvider _firmwareDefinitionStateProvider;

		public LogicalParameterDefinitionAndInstantiationFactory(
			ILogicalFirmwareMetadataProvider firmwareMetadataProvider,
			ICategorizedLogger log,
			IElementDefinitionFactory elementDefinitionFactory = null,
			Version mdaVersion = null,
			IApplicationCache applicationCache = null)
		{
			_firmwareMetadataProvider = firmwareMetadataProvider.ThrowIfNull(nameof(firmwareMetadataProvider));
			_log = log.ThrowIfNull(nameof(log));
			// With no version given this becomes 1.0, so major 1 and minor 0 reach the state
			// factory below.
			mdaVersion ??= new Version(1, 0);
			elementDefinitionFactory ??= new ElementDefinitionFactory(ListConverter.Common);
			// Created once per factory instance, so every result this factory returns shares the
			// same definition state.
			_firmwareDefinitionStateProvider = new FirmwareDefinitionStateFactory(
				_firmwareMetadataProvider,
				elementDefinitionFactory,
				mdaVersion.Major,
				mdaVersion.Minor,
				applicationCache ?? ApplicationCache.Common
				);
		}
		public ILogicalParameterDefinitionAndInstantiation GetLogicalParameterDefinitionAndInstantiationForInterfaceVersion(ILogicalParameterInterfaceVersion interfaceVersion)
		{
			// A new storage object is built on every call; nothing here caches results per
			// version.
			var elementDefinitionsStorage = new ElementDefinitionStorage(_firmwareDefinitionStateProvider, interfaceVersion);
			return new LogicalParameterDefinitionAndInstantiation(
					_firmwareMetadataProvider.GetFirmwareMetadata(interfaceVersion),
					elementDefinitionsStorage
				);
		}
	}
}
