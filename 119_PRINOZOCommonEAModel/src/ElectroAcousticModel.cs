/*
 * Builds the model's component set on construction. It discovers component factories, by default
 * through reflection over DLLs whose names match *Model*Factory*, and keeps only those that report
 * support for the given firmware configuration. Exactly one of those must produce
 * IModelCalculations. The components the factories create are joined with the caller's model
 * inputs. They go, together with the common data path and any extra dependency providers, into a
 * DependencyResolvingContainer, which CreateCommandSet hands to the base container.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using PRINOZO.Common.ComponentFramework;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Common.Definition.FirmwareStructures;
using PRINOZO.Common.Extensions.System;
using PRINOZO.Common.Logging;

namespace PRINOZO.Common.EAModel
{
    public class ElectroAcousticModel : ComponentContainer, IElectroAcousticModel
    {
        /// <summary>
        /// Set once in the constructor and returned as-is by CreateCommandSet, so the base
        /// container works on the components built here.
        /// </summary>
        [FulfillsDependencies]
        private readonly DependencyResolvingContainer _components;


        public ElectroAcousticModel(
                                FirmwareConfigurationVersion firmwareConfigurationVersion, 
                                ICommonDataPath commonDataPath, 
                                IEnumerable<object> modelInputs, 
                                Logger logger = null, 
                                ComponentDiscoveryMechanism<ComponentFactory<EAModelCreationContext>, EAModelCreationContext>
                                    modelFactoryDiscovery = null,
                                IEnumerable<object> additionalComponentsThatFulfillDependencies = null
                               )
        {
            modelFactoryDiscovery = modelFactoryDiscovery ?? new ReflectionComponentDiscoveryMechanism<ComponentFactory<EAModelCreationContext>, EAModelCreationContext>(name: "*Model*Factory*.dll");
            logger = logger ?? Logger.Common();
            // The category-bound logger is for this class's own messages, while the unbound logger
            // goes into the creation context for the factories.
            var categorizedLogger = logger.BindCategory(this);
            categorizedLogger.Info("Searching for Model Factories for FWConfig " + firmwareConfigurationVersion);

            var context = new EAModelCreationContext(firmwareConfigurationVersion, logger);

            // Load failures reported by discovery are logged as errors together with the type that
            // failed.
            Action<Type, Exception> discoveryErrorHandler = (t, ex) =>
                                        categorizedLogger.Error(
                                            string.Format(CultureInfo.InvariantCulture,
                                                          "Error loading EAModel Factory: {0}", t), ex);

            // Splits discovered factories into those supporting this context (TrueItems) and those
            // that do not (FalseItems).
            var factories =
                modelFactoryDiscovery.AvailableComponents(discoveryErrorHandler)
                                     .GroupByBool(cf => cf.IsComponentSupportedFor(context));
            var supportedFactories = factories.TrueItems.ToArray();
            var unsupportedFactories = factories.FalseItems;
            categorizedLogger.Debug(() => modelFactoryDiscovery.GetSupportedFactoriesDescription(supportedFactories, unsupportedFactories));
            // Exactly one supported factory may produce IModelCalculations: none throws below, and
            // two or more throws with a tab-indented list of their type names.
            var modelFactoryCount = supportedFactories.Count(factory => factory.ComponentType == typeof(IModelCalculations));
            if (modelFactoryCount == 0)
            {
                throw new InvalidOperationException("Could not find a Model Factory for FirmwareConfig:  " + firmwareConfigurationVersion.String);
            }
            if (modelFactoryCount > 1)
            {
                var modelFactoryNameList = string.Join(Environment.NewLine, supportedFactories.Where(factory => factory.ComponentType == typeof(IModelCalculations)).Select(factory => "\t" + factory.GetType().Name));
                throw new InvalidOperationException("There are multiple Model Factories for FirmwareConfig:  " + firmwareConfigurationVersion + ".  They are:\r\n" + modelFactoryNameList);
            }

            // Every supported factory creates a component, not only the IModelCalculations one.
            // Select and Concat are lazy, so CreateComponent runs only when this sequence is
            // enumerated.
            var components = supportedFactories.Select(factory => factory.CreateComponent(context))  /* model calc factories create the model calcs.. */
                                               .Concat(modelInputs);  /* add the additional configured model inputs... */

            // The common data path is always offered as a dependency; extra providers are appended
            // only when they are given.
            IEnumerable<object> modelDependencies = new object[] { commonDataPath };
            if (additionalComponentsThatFulfillDependencies != null)
            {
                modelDependencies = modelDependencies.Concat(additionalComponentsThatFulfillDependencies);
            }

            _components = new DependencyResolvingContainer(components,
                                                           modelDependencies,
                                                           logger: categorizedLogger);
        }

        protected override DependencyResolvingContainer CreateCommandSet()
        {
            return _components;
        }
    }
}
