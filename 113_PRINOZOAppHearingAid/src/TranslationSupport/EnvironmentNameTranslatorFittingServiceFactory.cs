using System;
using PRINOZO.Common.Extensions.System;
using PRINOZO.Fitting.Services.Framework;
using PRINOZO.VirtualFitting.Features.ParameterTransformations;
using PRINOZO.VirtualFitting.Services.Framework;

namespace PRINOZO.App.HearingAid.TranslationSupport
{
    /// <summary>
    /// Concrete factory class to instantiate a EnvironmentNameTranslatorFittingService.
    /// </summary>
    public class EnvironmentNameTranslatorFittingServiceFactory : FittingServiceFactory
    {
        #region Private members

        private readonly AppContext _appContext;


        #endregion

        #region Constructor & Destructor & Finalizer

        /// <summary>
        /// Initializes a new instance of the <see cref="EnvironmentNameTranslatorFittingServiceFactory"/> class.
        /// </summary>
        /// <param name="appContext">The application context.</param>
        public EnvironmentNameTranslatorFittingServiceFactory(AppContext appContext)
        {
            // A null context throws here rather than when the service is created.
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
        public override bool IsComponentSupportedFor(FittingServiceFactoryContext context)
        {
            // Supports every context, so this service is offered for each fitting regardless of
            // device.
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
        /// A <see cref="IFittingService" />
        /// </returns>
        public override object CreateComponent(FittingServiceFactoryContext context)
        {
            // Each call returns a new service sharing the context's translator or creating its
            // own.
            return new EnvironmentNameTranslatorFittingService(_appContext);
        }
    }

    #endregion
}
