/*
 * Keeps a sorted rule array of type T that is built lazily on first use. Rules come either from a
 * supplied set or from instances of T created from the concrete subclass's assembly. Extra
 * transformation objects are appended, DependencyResolver.Resolve runs over the combined list, and
 * only items of type T are handed to the subclass's Sort. Subclasses supply Sort and ApplyTo.
 */
namespace PRINOZO.TeldeLia.Parameters.Transformations.Implementation
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Linq;
    using PRINOZO.Common.ComponentFramework;
    using PRINOZO.Common.ComponentFramework.Utils;

    /// <summary>
    /// Base class for managing transformation rule collections that should be applied to an interface
    /// If no transformation rules supplied, dynamically finds and adds all the rules in the current assembly
    /// </summary>
    public abstract class TransformationRuleCollectionBase<T, TK> : IEnumerable<T> where T : class
    {
        protected abstract T[] Sort(IEnumerable<T> rules);
        private readonly IAssemblyService _assemblyService;

        /// <summary>
        /// The default Lazy mode builds the rules once even across threads. An exception thrown
        /// while building is cached and rethrown on every later access.
        /// </summary>
        private readonly Lazy<T[]> _rules;
        protected IEnumerable<T> Rules => _rules.Value;

        protected TransformationRuleCollectionBase(IAssemblyService assemblyService, params object[] transformations)
        {
            // If a caller passes null as the whole array instead of as an element, Any itself
            // throws ArgumentNullException.
            if (transformations.Any(transformation => transformation == null))
            {
                throw new ArgumentNullException(nameof(transformations), "Transformations cannot be null.");
            }

            // A null service falls back to AssemblyService.Common.
            _assemblyService = assemblyService ?? AssemblyService.Common;
            _rules = new Lazy<T[]>(() =>
                                       InitializeRuleSet(transformations));
        }

        protected TransformationRuleCollectionBase(IAssemblyService assemblyService, Func<ParameterTransformationEntity> transformationsFunc)
        {
            if (transformationsFunc == null)
            {
                throw new ArgumentNullException(nameof(transformationsFunc), "transformationsFunc cannot be null.");
            }

            _assemblyService = assemblyService ?? AssemblyService.Common;
            // transformationsFunc is called only when the rules are first built, not here, and its
            // result is not null-checked.
            _rules = new Lazy<T[]>(() =>
                                       InitializeRuleSet(new object[] { transformationsFunc() }));
        }

        /// <summary>
        /// The supplied transformRules replace assembly discovery, so this constructor keeps no
        /// assembly service.
        /// </summary>
        protected TransformationRuleCollectionBase(IEnumerable<T> transformRules, params object[] transformations)
        {
            if (transformations.Any(transformation => transformation == null))
            {
                throw new ArgumentNullException(nameof(transformations), "Transformations cannot be null.");
            }

            _rules = new Lazy<T[]>(() => InitializeRuleSet(transformations, transformRules));
        }

        public abstract void ApplyTo(TK context);

        /// <summary>
        /// Returns a typed enumerator for this collection
        /// </summary>
        /// <returns>IEnumerator of the passed type T</returns>
        public IEnumerator<T> GetEnumerator()
        {
            return Rules.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        private T[] InitializeRuleSet(object[] transformations, IEnumerable<T> rules = null)
        {
            // GetType() is the runtime subclass, so discovery scans the subclass's assembly rather
            // than this base class's assembly.
            rules = rules ?? _assemblyService.CreateInstancesInAssembly<T>(GetType().Assembly);

            var combinedSet = rules.Cast<object>().ToList();
            // The transformations are appended after the rules so that Resolve sees both in one
            // list.
            combinedSet.AddRange(transformations);

            DependencyResolver.Resolve(combinedSet);

            // Transformation objects that are not T take part only in resolution and are dropped
            // before sorting.
            return Sort(combinedSet.OfType<T>());
        }
    }
}
