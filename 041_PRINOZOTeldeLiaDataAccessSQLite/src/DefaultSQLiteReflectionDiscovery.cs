using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using PRINOZO.Common.ComponentFramework;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Common.ComponentFramework.Utils;
using PRINOZO.Common.Logging;
using PRINOZO.Common.Parameters.FirmwareMetadataProvider;
using PRINOZO.TeldeLia.DataAccess.SQLite;
using PRINOZO.TeldeLia.Parameters.Conversion;
using PRINOZO.TeldeLia.Parameters.Transformations;
using PRINOZO.TeldeLia.Parameters.Transformations.Implementation;

namespace PRINOZO.Common.DataAccess.Discovery
{
    /// <summary>
    /// Builds the data access bundle from the types of this assembly: every repository provider that
    /// supports the context contributes its component, and every data provider of a
    /// "*.DataAccess.SQLite" namespace (a class implementing a provider interface) that no repository provider contributes is created when its constructor can be served from the context.
    /// Data providers whose dependencies nothing in the bundle fulfils are left out.
    /// </summary>
    public class DefaultSQLiteReflectionDiscovery
    {
        private readonly ICommonDataPath _commonDataPath;

        public DefaultSQLiteReflectionDiscovery(ICommonDataPath commonDataPath)
        {
            _commonDataPath = commonDataPath;
        }

        public RepositoryContainer CreateDataAccessBundle(RepositoryBindingContext context)
        {
            context = context ?? new RepositoryBindingContext(_commonDataPath);
            var logger = Logger.Common().BindCategory(typeof(RepositoryBindingContext));
            var types = GetLoadableTypes()
                .Where(type => type.IsClass && !type.IsAbstract && !type.ContainsGenericParameters && !type.IsNested)
                .ToList();

            // The common data path is in the bundle, so the connection providers find their files;
            // the application cache, so the data providers cache their results.
            var repositories = new List<object> { context.CommonDataPath, ApplicationCache.Common };
            foreach (var type in types.Where(type => typeof(RepositoryProvider).IsAssignableFrom(type)))
            {
                var provider = (RepositoryProvider)Create(type, context, logger);
                if (provider != null && provider.IsComponentSupportedFor(context))
                {
                    repositories.Add(provider.CreateComponent(context));
                }
            }

            var dataProviders = types
                .Where(type => type.Namespace != null && type.Namespace.EndsWith(".DataAccess.SQLite", StringComparison.Ordinal)
                               && !typeof(RepositoryProvider).IsAssignableFrom(type)
                               && repositories.All(repository => repository.GetType() != type)
                               && type.GetInterfaces().Any(implemented => implemented.Name.EndsWith("Provider", StringComparison.Ordinal)))
                .Select(type => Create(type, context, logger))
                .Where(dataProvider => dataProvider != null)
                .ToList();

            // A provider is kept only when the rest of the bundle fulfils its dependencies; leaving
            // one out can strand another, so this repeats until nothing more drops out.
            bool removed;
            do
            {
                var candidates = repositories.Concat(dataProviders).Append(logger).ToList();
                removed = dataProviders.RemoveAll(dataProvider =>
                    !DependencyResolver.CanFulfillDependencies<NeedsDependencyAttribute>(dataProvider.GetType(), candidates)) > 0;
            }
            while (removed);

            return new RepositoryContainer(repositories.Concat(dataProviders), logger);
        }

        private static IEnumerable<Type> GetLoadableTypes()
        {
            try
            {
                return typeof(DefaultSQLiteReflectionDiscovery).Assembly.GetTypes();
            }
            catch (ReflectionTypeLoadException exception)
            {
                return exception.Types.Where(type => type != null);
            }
        }

        /// <summary>
        /// Uses a public constructor whose parameters are all optional or are the context, its
        /// catalog id, its common data path, the data access logger or the common directory service; a public static property of
        /// the type's own type (a shared instance) serves when there is no such constructor.
        /// </summary>
        private static object Create(Type type, RepositoryBindingContext context, ICategorizedLogger logger)
        {
            foreach (var constructor in type.GetConstructors().OrderBy(c => c.GetParameters().Length))
            {
                var parameters = constructor.GetParameters();
                var arguments = parameters.Select(parameter => GetArgument(parameter, context, logger)).ToArray();
                if (arguments.All(argument => argument != Missing.Value))
                {
                    return constructor.Invoke(arguments);
                }
            }

            return type.GetProperties(BindingFlags.Public | BindingFlags.Static)
                .FirstOrDefault(property => property.PropertyType == type)?.GetValue(null);
        }

        private static object GetArgument(ParameterInfo parameter, RepositoryBindingContext context, ICategorizedLogger logger)
        {
            if (parameter.ParameterType == typeof(RepositoryBindingContext))
            {
                return context;
            }

            if (parameter.ParameterType == typeof(ICommonDataPath))
            {
                return context.CommonDataPath;
            }

            if (parameter.ParameterType == typeof(ICategorizedLogger))
            {
                return logger;
            }

            if (parameter.ParameterType == typeof(PRINOZO.Common.Serialization.IDirectoryService))
            {
                return PRINOZO.Common.Serialization.DirectoryService.Common;
            }

            // The parameter set provider (not its two sub-providers, which it makes itself) reads its sets through a
            // converter over the product's MDA map and firmware metadata under the common data path.
            if (parameter.ParameterType == typeof(IParameterConverter) && parameter.Member.DeclaringType == typeof(ParameterSetDataProvider))
            {
                return new ParameterConverter(new MdaParameterMapProvider(context.CommonDataPath), new DefaultFirmwareMetadataProvider(context.CommonDataPath),
                    new ManualLogicalTransformationRuleCollection(Enumerable.Empty<ILogicalParameterTransformRule>()));
            }

            if (parameter.ParameterType == typeof(int?) && parameter.Name == "catalogId")
            {
                return context.CatalogId;
            }

            return parameter.HasDefaultValue ? parameter.DefaultValue : Missing.Value;
        }
    }
}
