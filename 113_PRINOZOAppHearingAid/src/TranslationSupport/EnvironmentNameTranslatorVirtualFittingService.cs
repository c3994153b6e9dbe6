using PRINOZO.VirtualFitting.Services.Framework;

namespace PRINOZO.App.HearingAid.TranslationSupport
{
    /// <summary>
    /// This service is used to translate a string from a String requirement type value to its corresponding dialect via a corresponding environment resource directory.
    /// </summary>
    public class EnvironmentNameTranslatorVirtualFittingService : EnvironmentNameTranslatorServiceBase, IStatelessVirtualFittingService, IVirtualFittingService
    {
        #region Public properties

        #endregion

        #region Properties & fields - Non-Public

        #endregion

        #region Constructor & Destructor & Finalizer

        /// <summary>
        /// Initializes a new instance of the <see cref="EnvironmentNameTranslatorVirtualFittingService" /> class.
        /// </summary>
        /// <param name="appContext">The application context.</param>
        public EnvironmentNameTranslatorVirtualFittingService(AppContext appContext) : base(appContext)
        {

        }

        #endregion

        #region Methods - Non-Public

        #endregion
    }
}
