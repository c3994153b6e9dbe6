/*
 * Wraps parameter alteration entries for parameter sub-rule creation; the sequence is stored by
 * reference, so a lazy query is enumerated only when a consumer reads it.
 */
using System.Collections.Generic;
using PRINOZO.Common.ComponentFramework;
using PRINOZO.Common.Extensions.System;

namespace PRINOZO.CalteVo.FileUtilities.AssetsHarvester
{
    public class ParameterTransformSubRuleCreationContext
    {
        public IEnumerable<PhysicalDefinitionParameterAlterationEntity> ParameterAlterations { get; private set; }

        public ParameterTransformSubRuleCreationContext(IEnumerable<PhysicalDefinitionParameterAlterationEntity> parameterAlterations)
        {
            ParameterAlterations = parameterAlterations;
        }
    }
}
