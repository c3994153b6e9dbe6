/*
 * Contract for building logical firmware metadata from a discovered LpiDefinition, using the
 * metadata already known and a logical parameter interface version.
 */
using PRINOZO.Common.Definition.FirmwareStructures;
using PRINOZO.Common.Parameters.LogicalModel.Entity;
using PRINOZO.FCP.Protocols.Piccolo;
using System.Collections.Generic;
using System.ComponentModel.Design;

namespace PRINOZO.FCP.Parameters
{
	public interface IDiscoveredFirmwareMetadataFactory
	{
		LogicalFirmwareMetadata CreateLogicalFirmwareMetadata(LpiDefinition discoveredLpiDefinition, List<ILogicalFirmwareMetadata> knownMetadata, ILogicalParameterInterfaceVersion logicalParameterInterfaceVersion);
	}
}
