/*
 * Applies configured property changes to individual parameters during the Parameter phase.
 * SubRules is built once, on first use, from the configuration's ParameterAlterations through
 * ParameterTransformSubRuleFactory; each sub-rule has a target parameter name, an optional version
 * constraint and an Alter action. Parameters in every block of the context's block map are matched
 * through IsEquivalentTo, which also accepts names carrying a "~index " prefix, so one sub-rule
 * reaches every part of a parameter split by PerMemoryParameterRule.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PRINOZO.Common.ComponentFramework;
using PRINOZO.Common.Parameters.MemoryModel.Entity;

namespace PRINOZO.CalteVo.FileUtilities.AssetsHarvester.Implementation.Transformations
{
    public class ParameterPropertyAlterationRule : ITransformRuleSet
    {
        [NeedsDependency]
        private readonly PhysicalDefinitionTransformationEntity _configTransforms;
        private IList<IParameterTransformSubRule> _subRules;
        
        private IList<IParameterTransformSubRule> SubRules
        {
            get
            {
                if (_subRules == null)
                {
                    ParameterTransformSubRuleCreationContext input = new ParameterTransformSubRuleCreationContext(_configTransforms.ParameterAlterations);
                    // The cast requires the factory to return a List; any other IList type throws
                    // InvalidCastException here.
                    _subRules = (List<IParameterTransformSubRule>)new ParameterTransformSubRuleFactory(null).CreateComponent(input);
                }

                return _subRules;
            }
        }

        /// <summary>
        /// Apply the rule to the given context
        /// </summary>
        /// <param name="context"></param>
        public void Transform(MetadataTransformationContext context)
        {
            IEnumerable<FirmwareParameter> parameters = context.BlockNameMap.Values.SelectMany((b) => b.Parameters);

            foreach (FirmwareParameter parameter in parameters)
            {
                string paramName = parameter.Name;
                // Matching rules are copied to an array using the name read before any Alter call,
                // so a rule that renames the parameter cannot change which rules run on it; they
                // run in SubRules order.
                IParameterTransformSubRule[] rules = SubRules.Where((r) =>
                    (r.Constraint == null || r.Constraint.IsWithinConstraint(context.Version)) &&
                    IsEquivalentTo(paramName, r.Parameter)).ToArray();

                foreach (IParameterTransformSubRule rule in rules)
                {
                    rule.Alter(parameter);
                }
            }
        }

        /// <summary>
        /// Indicates whether the rule should be applied to the given context
        /// </summary>
        /// <param name="context"></param>
        /// <returns></returns>
        public bool IsApplicableTo(MetadataTransformationContext context)
        {
            return SubRules.Any((r) => (r.Constraint == null || r.Constraint.IsWithinConstraint(context.Version)) &&
                context.BlockNameMap.Values.SelectMany((b) => b.Parameters).Any((p) => IsEquivalentTo(p.Name, r.Parameter)));
        }

        /// <seealso cref="ITransformRuleSet.Phase"/>
        public MetadataTransformationContextPhase Phase
        {
            get { return MetadataTransformationContextPhase.Parameter; }
        }

        private static bool IsEquivalentTo(string parameter, string ruleParameter)
        {
            if (parameter == ruleParameter) return true;
            // Splits at the first space only: "~3 Max Level" gives "~3" and "Max Level", while a
            // name with no space gives one part and so no match.
            string[] parts = parameter.Split(new char[] { ' ' }, 2);
            // Everything after the first space is compared, so "~0 Gain Max" matches "Gain Max"
            // but not "Gain".
            return parts.Length > 1 && parts[0].StartsWith("~", StringComparison.Ordinal)
                && parts[1] == ruleParameter;
        }
    }
}
