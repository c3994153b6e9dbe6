/*
 * Pairs firmware logical metadata with its element definition storage in one object. The
 * constructor rejects null for either part, and both properties are get-only, so they stay
 * non-null for the object's lifetime.
 */
using PRINOZO.Common.Extensions.System;
using PRINOZO.Common.Parameters.LogicalDefinitions;
using PRINOZO.Common.Parameters.LogicalModel.Entity;

namespace PRINOZO.FCP.FirmwareServices.DeviceFirmwareUpdate.Scripts
{
	public class LogicalParameterDefinitionAndInstantiation : ILogicalParameterDefinitionAndInstantiation
	{
		public LogicalParameterDefinitionAndInstantiation(ILogicalFirmwareMetadata definition,
			IElementDefinitionStorage instantiation)
		{
			Definition = definition.ThrowIfNull(nameof(definition));
			Instantiation = instantiation.ThrowIfNull(nameof(instantiation));
		}

		public ILogicalFirmwareMetadata Definition { get; }
		public IElementDefinitionStorage Instantiation { get; }
	}
}
