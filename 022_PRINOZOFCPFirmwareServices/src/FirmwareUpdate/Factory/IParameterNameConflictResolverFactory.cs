/*
 * Declares a factory whose CreateConflictResolver builds an IParameterNameConflictResolver for
 * whatever parameter definition storage the caller passes in.
 */
using PRINOZO.Common.Extensions.System;
using PRINOZO.Common.Parameters.NameResolvers;
using PRINOZO.Common.Parameters.PhysicalDefinitions;
using PRINOZO.FCP.Parameters.ParameterMapping;
using PRINOZO.FCP.Protocols;
using System;

namespace PRINOZO.FCP.FirmwareServices.FirmwareUpdate.Factory
{
    public interface IParameterNameConflictResolverFactory
    {
        IParameterNameConflictResolver CreateConflictResolver(IParameterDefinitionStorage definitionStorage);
    }
}
