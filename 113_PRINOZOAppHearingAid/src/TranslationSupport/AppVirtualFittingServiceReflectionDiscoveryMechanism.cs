using PRINOZO.Common.ComponentFramework;
using PRINOZO.Common.Extensions.System;
using PRINOZO.VirtualFitting.Services.Framework;
using PRINOZO.VirtualFitting.Services.Framework.Discovery;
using System;
using System.Collections.Generic;
using System.IO;

namespace PRINOZO.App.HearingAid.TranslationSupport
{
    /// <summary>
    /// This class provides an app specific virtual fitting service discovery mechanism using reflection and including the default services needed by the application.
    /// </summary>
    public class AppVirtualFittingServiceReflectionDiscoveryMechanism : VirtualFittingServiceDiscoveryMechanism
    {
        #region Private member(s)

        private readonly AppContext _appContext;

        #endregion // Private member(s)

        #region Constructor(s)

        /// <summary>
        /// Initializes a new instance of the <see cref="AppVirtualFittingServiceReflectionDiscoveryMechanism"/> class.
        /// </summary>
        /// <param name="appContext">The application context.</param>
        /// <param name="wrappedDiscoveryMechanism">The wrapped discovery mechanism.</param>
        public AppVirtualFittingServiceReflectionDiscoveryMechanism(
            AppContext appContext,
            ComponentDiscoveryMechanism<VirtualFittingServiceFactory, VirtualFittingServiceFactoryContext> wrappedDiscoveryMechanism)
            : base(wrappedDiscoveryMechanism)
        {
            // The wrapped mechanism is passed to the base class, which supplies the discovered
            // components below.
            _appContext = appContext.ThrowIfNull(nameof(appContext));
        }

        /// <summary>
        ///     Initializes a new instance of the <see cref="AppVirtualFittingServiceReflectionDiscoveryMechanism"/> class.
        /// </summary>
        /// <param name="appContext">The application context.</param>
        /// <param name="assemblyDirectory">The directory to search in; <code>null</code> implies the current process' directory.</param>
        /// <param name="searchPattern">[OPTIONAL] The search pattern; defaults to the virtual fitting services assembly pattern.</param>
        /// <param name="searchDepth">[OPTIONAL] The search depth; defaults to <code>AllDirectories</code>.</param>
        /// <param name="factoryDiscoveryFilteringPredicate">Option filtering predicate used while checking for factory types within an assembly.</param>
        public AppVirtualFittingServiceReflectionDiscoveryMechanism(
            AppContext appContext,
            string assemblyDirectory = null,
            string searchPattern = "*.VirtualFitting.*Services*.dll",
            SearchOption searchDepth = SearchOption.AllDirectories,
            Predicate<Type> factoryDiscoveryFilteringPredicate = null)
            : this(
                appContext: appContext,
                wrappedDiscoveryMechanism:
                    Reflection(
                        assemblyDirectory,
                        searchPattern,
                        searchDepth,
                        factoryDiscoveryFilteringPredicate)
            )
        { }

        #endregion // Constructor(s)

        #region Public method(s)

        public override IEnumerable<VirtualFittingServiceFactory> AvailableComponents(Action<Type, Exception> onLoadError = null)
        {
            // The app's environment name translator is always offered, ahead of anything found by
            // reflection.
            List<VirtualFittingServiceFactory> factories = new List<VirtualFittingServiceFactory>
            {
                new EnvironmentNameTranslatorVirtualFittingServiceFactory(_appContext),
                 // Note: Factories for custom fitting services can be added here.
            };

            // Discovered factories follow the built-in one, so it keeps first place in the list.
            factories.AddRange(base.AvailableComponents(onLoadError));
            return factories;
        }

        #endregion // Public method(s)
    }
}
