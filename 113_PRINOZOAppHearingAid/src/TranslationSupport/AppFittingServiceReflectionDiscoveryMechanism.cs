using PRINOZO.Common.Extensions.System;
using PRINOZO.Fitting.Services.Framework;
using PRINOZO.Fitting.Services.Framework.Discovery;
using System;
using System.Collections.Generic;
using System.IO;

namespace PRINOZO.App.HearingAid.TranslationSupport
{
    /// <summary>
    /// This class provides an app specific fitting service discovery mechanism using reflection and include default services needed by the application.
    /// Any default services that the app needs should be added here.
    /// </summary>
    public class AppFittingServiceReflectionDiscoveryMechanism : FittingServiceDiscoveryMechanism
    {
        #region Private member(s)

        private readonly AppContext _appContext;

        private readonly
            Common.ComponentFramework.ComponentDiscoveryMechanism<
            FittingServiceFactory,
            FittingServiceFactoryContext> _mechanism;

        #endregion // Private member(s)

        #region Constructor(s)

        public AppFittingServiceReflectionDiscoveryMechanism(
            AppContext appContext,
            Common.ComponentFramework.ComponentDiscoveryMechanism<
                FittingServiceFactory,
                FittingServiceFactoryContext>
                wrappedDiscoveryMechanism)
        {
            // Both arguments are required; a null throws during construction, not at discovery
            // time.
            _mechanism = wrappedDiscoveryMechanism.ThrowIfNull(nameof(wrappedDiscoveryMechanism));
            _appContext = appContext.ThrowIfNull(nameof(appContext));
        }


        /// <summary>
        ///     Initializes a new instance of the <see cref="AppFittingServiceReflectionDiscoveryMechanism"/> class.
        /// </summary>
        /// <param name="appContext">The application context.</param>
        /// <param name="assemblyDirectory">The directory to search in; <code>null</code> implies the current process' directory.</param>
        /// <param name="searchPattern">[OPTIONAL] The search pattern; defaults to the fitting services assembly pattern.</param>
        /// <param name="searchDepth">[OPTIONAL] The search depth; defaults to <code>AllDirectories</code>.</param>
        public AppFittingServiceReflectionDiscoveryMechanism(
            AppContext appContext,
            string assemblyDirectory = null,
            string searchPattern = "*.Fitting.Services*.dll",
            SearchOption searchDepth = SearchOption.AllDirectories)
            : this(
                appContext: appContext,
                wrappedDiscoveryMechanism:
                new ReflectionFittingServiceDiscoveryMechanism(
                    assemblyDirectory,
                    searchPattern,
                    searchDepth)
            )
        { }

        #endregion // Constructor(s)

        #region Public method(s)

        public override IEnumerable<FittingServiceFactory> AvailableComponents(Action<Type, Exception> onLoadError = null)
        {
            // The app's own factory is listed before the discovered ones, so it comes first in the
            // result.
            List<FittingServiceFactory> factories = new List<FittingServiceFactory>
            {
                new EnvironmentNameTranslatorFittingServiceFactory(_appContext)
                // Note: Factories for custom fitting services can be added here.
            };

            // Load errors from discovered assemblies go to the caller's callback; the built-in
            // factory is added regardless.
            factories.AddRange(_mechanism.AvailableComponents(onLoadError));
            return factories;
        }

        /// <summary>
        /// Known types come only from the wrapped mechanism; the built-in factory adds none.
        /// </summary>
        public override IEnumerable<Type> SerializationKnownTypes()
        {
            return _mechanism.SerializationKnownTypes();
        }
        #endregion // Public method(s)
    }
}
