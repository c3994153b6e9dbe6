/*
 * Builds one combined instrument value translator from plugin factories that discovery mechanisms
 * supply at run time. The translator comes from two plugin families: custom translator factories,
 * whose association tables are merged into one, and parameter renaming translator factories, whose
 * translator lists are joined into one collection. The factory reports support only when a family
 * has discovered factories and the creation context carries a context for that family.
 * CreateComponent then hands the merged table and the joined list to a
 * CommonInstrumentValueTranslator.
 */
namespace PRINOZO.Common.Parameters
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using ComponentFramework;
    using ComponentFramework.Utils;
    using Extensions.System;
    using Logging;
    using Translators;

    public class InstrumentValueTranslatorFactory :
        ComponentFactory<InstrumentValueTranslatorCreationContext>
    {
        private readonly ComponentDiscoveryMechanism<CustomTranslatorFactory, ICustomTranslatorDiscoveryContext>
            _translatorDiscovery;
        private readonly ComponentDiscoveryMechanism<ParameterRenamingTranslatorFactory, IParameterRenamingTranslatorDiscoveryContext>
            _renamingTranslatorDiscovery;

        /// <summary>
        /// Uses reflection discovery for both families, with assembly loading off and no assembly
        /// directory given.
        /// </summary>
        public InstrumentValueTranslatorFactory()
        {
            _translatorDiscovery =
                new ReflectionComponentDiscoveryMechanism<CustomTranslatorFactory, ICustomTranslatorDiscoveryContext>
                    (useAssemblyLoadForDiscovery:false);
            _renamingTranslatorDiscovery =
                new ReflectionComponentDiscoveryMechanism<ParameterRenamingTranslatorFactory, IParameterRenamingTranslatorDiscoveryContext>
                    (useAssemblyLoadForDiscovery: false);
        }

        /// <summary>
        /// Uses each supplied mechanism as it is, and falls back to reflection discovery in
        /// assemblyDirectory for any that is null.
        /// </summary>
        public InstrumentValueTranslatorFactory(
            string assemblyDirectory = null,
            ComponentDiscoveryMechanism<CustomTranslatorFactory, ICustomTranslatorDiscoveryContext> translatorFactoryDiscoveryMechanism = null,
            ComponentDiscoveryMechanism<ParameterRenamingTranslatorFactory, IParameterRenamingTranslatorDiscoveryContext> structureTranslatorFactoryDiscoveryMechanism = null)
        {
            _translatorDiscovery = translatorFactoryDiscoveryMechanism ??
                                   new ReflectionComponentDiscoveryMechanism<CustomTranslatorFactory, ICustomTranslatorDiscoveryContext>(
                                       useAssemblyLoadForDiscovery: false, assemblyDirectory: assemblyDirectory);
            _renamingTranslatorDiscovery = structureTranslatorFactoryDiscoveryMechanism ??
                                           new ReflectionComponentDiscoveryMechanism<ParameterRenamingTranslatorFactory, IParameterRenamingTranslatorDiscoveryContext>(
                                               useAssemblyLoadForDiscovery: false, assemblyDirectory: assemblyDirectory);
        }

        /// <summary>
        /// Unlike the overload above, a null mechanism here becomes a manual mechanism with no
        /// factories. A family left null can then never make IsComponentSupportedFor true.
        /// </summary>
        public InstrumentValueTranslatorFactory(
            ComponentDiscoveryMechanism<CustomTranslatorFactory, ICustomTranslatorDiscoveryContext> translatorDiscovery,
            ComponentDiscoveryMechanism<ParameterRenamingTranslatorFactory, IParameterRenamingTranslatorDiscoveryContext> renamingTranslatorDiscovery)
        {
            _translatorDiscovery = translatorDiscovery ??
                                   new ManualComponentDiscoveryMechanism<CustomTranslatorFactory, ICustomTranslatorDiscoveryContext>(
                                       Enumerable.Empty<CustomTranslatorFactory>());
            _renamingTranslatorDiscovery = renamingTranslatorDiscovery ??
                                           new ManualComponentDiscoveryMechanism<ParameterRenamingTranslatorFactory, IParameterRenamingTranslatorDiscoveryContext>(
                                               Enumerable.Empty<ParameterRenamingTranslatorFactory>());
        }
        public override Type ComponentType { get; } = typeof(IInstrumentValueTranslator);

        /// <summary>
        /// Either family is enough. For example, with no custom translator plugins but a renaming
        /// plugin and a non-null RenamingTranslatorContext, this returns true, and CreateComponent
        /// then builds a translator with an empty association table.
        /// </summary>
        public override bool IsComponentSupportedFor(InstrumentValueTranslatorCreationContext context)
        {
            return (_translatorDiscovery.AvailableComponents().Any()
                    && context.CustomTranslatorContext != null)
                   ||
                   (_renamingTranslatorDiscovery.AvailableComponents().Any() && context.RenamingTranslatorContext != null);
        }

        public override object CreateComponent(InstrumentValueTranslatorCreationContext context)
        {
            // A plugin that fails to load is reported to the context's logger with its type and
            // exception. Results of the custom factories that are not CustomTranslatorAssociations
            // are dropped by the type filter.
            var customTranslators = _translatorDiscovery.
                SupportedComponentFactories(context.CustomTranslatorContext,
                    onLoadError: (t, ex) => context.CategorizedLogger.Error(FormattableString.Invariant(
                        $"Error loading custom translator plugin {t}."), ex)).
                Select(factory => factory.CreateComponent(context.CustomTranslatorContext)).
                Where(t => t is CustomTranslatorAssociations).Cast<CustomTranslatorAssociations>().AsCollection();


            // This chain is only a deferred LINQ query, so the renaming factories' CreateComponent
            // calls run when the Aggregate below is materialized. Any result that is not a
            // sequence of ParameterRenamingTranslator is dropped.
            IEnumerable<IEnumerable<ParameterRenamingTranslator>> structureTranslators = _renamingTranslatorDiscovery.
                SupportedComponentFactories(context.RenamingTranslatorContext,
                    onLoadError: (t, ex) => context.CategorizedLogger.Error(FormattableString.Invariant(
                        $"Error loading custom translator plugin {t}."), ex)).
                Select(f => f.CreateComponent(context.RenamingTranslatorContext)).
                Where(t => t is IEnumerable<ParameterRenamingTranslator>).
                Cast<IEnumerable<ParameterRenamingTranslator>>();

            // The table is sized from the total number of entries across all plugins. For example,
            // plugins with 3 and 4 associations give 7.
            var associations = new CustomTranslatorAssociations(customTranslators.Sum(t => t.Associations.Count));
            // Every key and value pair of every plugin is copied in discovery order into the
            // single table.
            foreach (var customTranslator in customTranslators)
            {
                foreach (var translatorPair in customTranslator.Associations)
                {
                    associations.Associations.Add(translatorPair.Key, translatorPair.Value);
                }
            }

            // Starting from an empty sequence, each plugin's list is appended in turn, so lists
            // [a, b] and [c] become [a, b, c].
            var structureTranslator = structureTranslators.Aggregate(Enumerable.Empty<ParameterRenamingTranslator>(),
                  (a, b) => a.Concat(b)).AsCollection();

            return new CommonInstrumentValueTranslator(associations, structureTranslator);
        }
    }
}
