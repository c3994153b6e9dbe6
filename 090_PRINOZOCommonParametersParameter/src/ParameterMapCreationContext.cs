/*
 * Bundles what ParameterMapFactory needs to build a map. The definition storage and name resolver
 * are required and throw on null. A missing logger falls back to Logger.Common(), bound to this
 * context's category. A missing conflict resolver falls back to
 * ThrowingParameterNameConflictResolver.Common.
 */
using PRINOZO.Common.Extensions.System;
using PRINOZO.Common.Logging;
using PRINOZO.Common.Parameters.NameResolvers;
using PRINOZO.Common.Parameters.PhysicalDefinitions;

namespace PRINOZO.Common.Parameters.ParameterMapping
{
    public class ParameterMapCreationContext
    {
        public ParameterMapCreationContext(IParameterDefinitionStorage definitions, IParameterNameResolver nameResolver, Logger logger = null, IParameterNameConflictResolver conflictResolver = null)
        {
            Definitions = definitions.ThrowIfNull(nameof(definitions));
            NameResolver = nameResolver.ThrowIfNull(nameof(nameResolver));
            CategorizedLogger = (logger ?? Logger.Common()).BindCategory(this);
            ConflictResolver = conflictResolver ?? ThrowingParameterNameConflictResolver.Common;
        }

        public IParameterNameResolver NameResolver { get; }

        public ICategorizedLogger CategorizedLogger { get; }

        public IParameterDefinitionStorage Definitions { get; }

        public IParameterNameConflictResolver ConflictResolver { get; }
    }
}
