using PRINOZO.Common.Extensions.System;
using PRINOZO.Fitting.Services.Framework;
using PRINOZO.VirtualFitting.Features.ParameterTransformations;
using System;

namespace PRINOZO.App.HearingAid.TranslationSupport
{
    /// <summary>
    /// This service is used to translate a string from a String requirement type value to its corresponding dialect via a corresponding environment resource directory.
    /// </summary>
    public class EnvironmentNameTranslatorFittingService : EnvironmentNameTranslatorServiceBase, IFittingService
    {
        #region Public properties

        #endregion

        #region Properties & fields - Non-Public

        #endregion

        #region Constructor & Destructor & Finalizer

        /// <summary>
        /// Initializes a new instance of the <see cref="EnvironmentNameTranslatorFittingService" /> class.
        /// </summary>
        /// <param name="appContext">The application context.</param>
        public EnvironmentNameTranslatorFittingService(AppContext appContext) : base(appContext)
        {

        }

        #endregion

        #region Methods - Non-Public

        #endregion
    }
}
