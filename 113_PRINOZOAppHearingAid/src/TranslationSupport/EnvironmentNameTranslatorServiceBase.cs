using PRINOZO.App.Resources.Main;
using PRINOZO.Common.Extensions.System;
using PRINOZO.VirtualFitting.Features.ParameterTransformations;
using System;

namespace PRINOZO.App.HearingAid.TranslationSupport
{
    /// <summary>
    /// This service is used to translate a string from a String requirement type value to its corresponding dialect via a corresponding environment resource directory.
    /// </summary>
    public abstract class EnvironmentNameTranslatorServiceBase : IEnvironmentNameTranslatorService, IDisposable
    {
        #region Public properties

        #endregion

        #region Properties & fields - Non-Public

        /// <summary>
        /// Owned and disposed here only when this instance created it; see the ownership flag
        /// below.
        /// </summary>
        private readonly ITranslations _melverexTranslator;
        private readonly bool _mustDisposeTranslator;

        #endregion

        #region Constructor & Destructor & Finalizer

        /// <summary>
        /// Initializes a new instance of the <see cref="EnvironmentNameTranslatorServiceBase" /> class.
        /// </summary>
        /// <param name="appContext">The application context.</param>
        public EnvironmentNameTranslatorServiceBase(AppContext appContext)
        {
            appContext.ThrowIfNull(nameof(appContext));

            // Only a translator created here is disposed by this instance; one taken from the
            // context belongs to its creator.
            _mustDisposeTranslator = appContext.MelverexTranslations == null;
            _melverexTranslator = appContext.MelverexTranslations
                ?? new MelverexTranslations(appContext.TargetAudience, appContext.Locale, appContext.CommonDataPath);
        }

        #endregion

        #region Methods - Non-Public

        /// <summary>
        /// Gets the environment name.
        /// </summary>
        /// <param name="environmentStringKey">The requirement stringKey.</param>
        /// <returns>
        /// Returns the environment name of the requirement stringKey if it exists,
        /// otherwise returns the requirement stringKey.
        /// </returns>
        public string GetEnvironmentName(string environmentStringKey)
        {
            // Per the summary, an unknown key comes back unchanged rather than as null.
            return _melverexTranslator.GetString(environmentStringKey);
        }

        /// <summary>
        /// Releases unmanaged and - optionally - managed resources.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Releases unmanaged and - optionally - managed resources.
        /// </summary>
        /// <param name="disposing">if set to <c>true</c> release unmanaged and managed resources; set to <c>false</c> release only unmanaged resource.</param>
        protected virtual void Dispose(bool disposing)
        {
            // Skips disposal for a shared translator, so one passed in through the context stays
            // usable after this service is disposed.
            if (!disposing || !_mustDisposeTranslator)
                return;

            ((IDisposable)_melverexTranslator)?.Dispose();
        }

        #endregion
    }
}
