using System;
using PRINOZO.Common.Extensions.System;
using PRINOZO.VirtualFitting.Features.ParameterTransformations;
using PRINOZO.VirtualFitting.Services.Framework;

namespace PRINOZO.App.HearingAid.TranslationSupport
{
    /// <summary>
    /// Concrete factory class to instantiate a EnvironmentNameTranslatorVirtualFittingService.
    /// </summary>
    public class EnvironmentNameTranslatorVirtualFittingServiceFactory : VirtualFittingServiceFactory
    {
        #region Private members

        private readonly AppContext _appContext;

        #endregion

        #region Constructor & Destructor & Finalizer

        /// <summary>
        /// Initializes a new instance of the <see cref="EnvironmentNameTranslatorVirtualFittingServiceFactory"/> class.
        /// </summary>
        /// <param name="appContext">The application context.</param>
        public EnvironmentNameTranslatorVirtualFittingServiceFactory(AppContext appContext)
        {
            // A null context throws here, before any service is created.
            _appContext = appContext.ThrowIfNull(nameof(appContext));
        }
        #endregion

        #region Public interfaces



        /// <summary>
        /// Determines whether the factory is responsible for creating component for the specified context.
        /// </summary>
        /// <param name="context">The context.</param>
        /// <returns>
        ///   <c>true</c> if the context is a supported type; otherwise <c>false</c>.
        /// </returns>
        public override bool IsComponentSupportedFor(VirtualFittingServiceFactoryContext context)
        {
            // Supports every context, so every virtual hearing aid gets this translator.
            return true;
        }

        /// <summary>
        /// The component's type
        /// </summary>
        public override Type ComponentType => typeof(IEnvironmentNameTranslatorService);

        /// <summary>
        /// Creates the component.
        /// </summary>
        /// <param name="context">The factory context for creating components.</param>
        /// <returns>
        /// A <see cref="IVirtualFittingService" />
        /// </returns>
        public override object CreateComponent(VirtualFittingServiceFactoryContext context)
        {
            // Each call creates a new service instance that shares the context.
            return new EnvironmentNameTranslatorVirtualFittingService(_appContext);
        }
    }

    #endregion
}
