/*
 * Builds a list of parameter sub-rules, one for each parameter alteration in the creation context.
 * Every alteration is matched to exactly one prototype rule found by scanning this assembly. The
 * matched prototype is cloned and populated, so the prototypes that are discovered once and cached
 * stay untouched. A context counts as supported when at least one of its alterations has a
 * matching rule.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PRINOZO.Common.ComponentFramework;
using PRINOZO.Common.ComponentFramework.Utils;

namespace PRINOZO.CalteVo.FileUtilities.AssetsHarvester.Implementation
{
    public class ParameterTransformSubRuleFactory : ComponentFactory<ParameterTransformSubRuleCreationContext>
    {
        private readonly IAssemblyService _assemblyService;
        /// <summary>
        /// Cache of prototype rules, built on first use of SubRules.
        /// </summary>
        private List<IParameterTransformSubRule> _subRules;

        public ParameterTransformSubRuleFactory(IAssemblyService assemblyService = null)
        {
            _assemblyService = assemblyService ?? AssemblyService.Common;
        }

        public override bool IsComponentSupportedFor(ParameterTransformSubRuleCreationContext context)
        {
            // Needs only one recognised alteration, so this does not promise that CreateComponent
            // will succeed. It is false when there are no alterations.
            return context.ParameterAlterations.Any(alteration => SubRules.Any(rule => rule.IsApplicableTo(alteration)));
        }

        private IList<IParameterTransformSubRule> SubRules
        {
            get
            {
                // Creates an instance of each IParameterTransformSubRule type that the assembly
                // service finds in this factory's assembly, once.
                return _subRules ?? (_subRules = _assemblyService.CreateInstancesInAssembly<IParameterTransformSubRule>(GetType().Assembly).ToList());
            }
        }

        public override Type ComponentType
        {
            get
            {
                return typeof(IParameterTransformSubRule);
            }
        }

        /// <summary>
        /// Stops at the first alteration that has no WhenValue or no single matching prototype.
        /// When there are no alterations it returns an empty list.
        /// </summary>
        public override object CreateComponent(ParameterTransformSubRuleCreationContext context)
        {
            var rules = new List<IParameterTransformSubRule>();

            foreach (var alteration in context.ParameterAlterations)
            {
                if (alteration.WhenValue == null)
                {
                    throw new ArgumentException("All parameter alterations need to have a WhenValue attribute.");
                }

                // Throws if more than one prototype reports that it applies, as well as returning
                // null when none does.
                var prototype = SubRules.SingleOrDefault(r => r.IsApplicableTo(alteration));

                if (prototype == null)
                {
                    throw new InvalidOperationException("Unrecognized parameter alteration. Make sure there is a IParameterTransformSubRule class that supports the alteration.");
                }

                // Cloning keeps the alteration's data out of the shared prototype.
                var rule = (IParameterTransformSubRule) prototype.Clone();
                rule.Populate(alteration);
                rules.Add(rule);
            }

            return rules;
        }
    }
}
