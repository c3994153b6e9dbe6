/*
 * Applies a rule set passed in directly, ordered by Phase, running each rule whose IsApplicableTo
 * returns true against the shared context.
 */
using System.Collections.Generic;
using System.Linq;

namespace PRINOZO.TeldeLia.Parameters.Transformations.Implementation;

public class ManualLogicalTransformationRuleCollection : TransformationRuleCollectionBase<ILogicalParameterTransformRule, ParameterTransformationContext>
{
    public ManualLogicalTransformationRuleCollection(IEnumerable<ILogicalParameterTransformRule> transformRules,
                                                     params object[] transformations)
        : base(transformRules, transformations) {}

    protected override ILogicalParameterTransformRule[] Sort(IEnumerable<ILogicalParameterTransformRule> rules)
    {
        // A stable sort, so rules within one phase keep the order they were passed in.
        return rules.OrderBy(rs => rs.Phase).ToArray();
    }

    public override void ApplyTo(ParameterTransformationContext context)
    {
        //Transforms in right order
        var rulesToApply = Rules.Where(r => r.IsApplicableTo(context));
        // rulesToApply is lazy, so each rule's IsApplicableTo runs just before that rule and sees
        // the context as left by the rules before it.
        foreach (var rule in rulesToApply)
        {
            rule.Transform(context);
        }
    }
}
