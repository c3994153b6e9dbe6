/*
 * Turns each memory block alteration into its own configured sub-rule by matching it against
 * prototype rules found in this assembly. The prototypes are discovered once and cached. Each
 * match is then cloned and filled from the alteration, so the cached prototypes are never changed.
 * IsComponentSupportedFor is a looser test than CreateComponent: it needs only one alteration to
 * have a matching rule, while CreateComponent needs every alteration to match.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PRINOZO.Common.ComponentFramework;
using PRINOZO.Common.ComponentFramework.Utils;

namespace PRINOZO.CalteVo.FileUtilities.AssetsHarvester.Implementation
{
    public class MemoryBlockTransformSubRuleFactory : ComponentFactory<MemoryBlockTransformSubRuleCreationContext>
    {
        private readonly IAssemblyService _assemblyService;
        /// <summary>
        /// Prototype instances, filled on the first read of SubRules and reused by every later
        /// call.
        /// </summary>
        private List<IMemoryBlockTransformSubRule> _subRules;

        public MemoryBlockTransformSubRuleFactory(IAssemblyService assemblyService = null)
        {
            _assemblyService = assemblyService ?? AssemblyService.Common;
        }

        public override bool IsComponentSupportedFor(MemoryBlockTransformSubRuleCreationContext context)
        {
            // True as soon as any single alteration has a rule, so CreateComponent can still throw
            // for the others. An empty alteration list gives false.
            return context.MemoryBlockAlterations.Any(alteration => SubRules.Any(rule => rule.IsApplicableTo(alteration)));
        }

        private IList<IMemoryBlockTransformSubRule> SubRules
        {
            get
            {
                // Builds one instance of each IMemoryBlockTransformSubRule type that the assembly
                // service finds in this factory's assembly, then keeps the list.
                return _subRules ?? (_subRules = _assemblyService.CreateInstancesInAssembly<IMemoryBlockTransformSubRule>(GetType().Assembly).ToList());
            }
        }

        public override Type ComponentType
        {
            get
            {
                return typeof(IMemoryBlockTransformSubRule);
            }
        }

        /// <summary>
        /// Returns one populated rule per alteration, in alteration order, and returns an empty
        /// list when there are no alterations. The first alteration that is invalid or unmatched
        /// throws, and no rules are returned.
        /// </summary>
        public override object CreateComponent(MemoryBlockTransformSubRuleCreationContext context)
        {
            var rules = new List<IMemoryBlockTransformSubRule>();

            foreach (var alteration in context.MemoryBlockAlterations)
            {
                if (alteration.WhenValue == null)
                {
                    throw new ArgumentException("All memory block alterations need to have a WhenValue attribute.");
                }

                // SingleOrDefault also throws an InvalidOperationException when two prototypes
                // both claim the same alteration, so matching rules must not overlap.
                var prototype = SubRules.SingleOrDefault(r => r.IsApplicableTo(alteration));

                if (prototype == null)
                {
                    throw new InvalidOperationException("Unrecognized memory block alteration. Make sure there is a IMemoryBlockTransformSubRule class that supports the alteration.");
                }

                // The cached prototype is cloned before Populate so that its state does not carry
                // over to the next alteration or the next call.
                var rule = (IMemoryBlockTransformSubRule) prototype.Clone();
                rule.Populate(alteration);
                rules.Add(rule);
            }

            return rules;
        }
    }
}
