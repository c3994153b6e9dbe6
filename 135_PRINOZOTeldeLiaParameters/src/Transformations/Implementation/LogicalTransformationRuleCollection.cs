/*
 * Orders the logical transformation rules by Phase, and on ApplyTo runs each rule whose
 * IsApplicableTo returns true on the shared context.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PRINOZO.Common.ComponentFramework.Utils;

namespace PRINOZO.TeldeLia.Parameters.Transformations.Implementation;

public class LogicalTransformationRuleCollection : TransformationRuleCollectionBase<ILogicalParameterTransformRule, ParameterTransformationContext>
{
    public LogicalTransformationRuleCollection(IAssemblyService assemblyService, ParameterTransformationEntity transformations)
        : base(assemblyService, transformations) {}

    public LogicalTransformationRuleCollection(IAssemblyService assemblyService, Func<ParameterTransformationEntity> transformationsFunc) 
        : base(assemblyService, transformationsFunc) {}

    protected override ILogicalParameterTransformRule[] Sort(IEnumerable<ILogicalParameterTransformRule> rules)
    {
        // OrderBy is stable, so rules within one phase keep the order they arrived in.
        return rules.OrderBy(rs => rs.Phase).ToArray();
    }

    public override void ApplyTo(ParameterTransformationContext context)
    {
        // Where is evaluated lazily, so each rule's applicability is checked just before it would
        // run and sees changes made by earlier rules.
        foreach (var component in Rules.Where(r => r.IsApplicableTo(context)))
        {
            component.Transform(context);
        }
    }
}
