using PRINOZO.App.Resources.Main;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.TeldeLia.DataAccess.SQLite.ConnectionProvider;
using System;

namespace PRINOZO.App.HearingAid.TranslationSupport
{
    /// <summary>
    /// Provides context information to custom application fitting services.
    /// </summary>
    public class AppContext
    {
        #region Private member(s)

        #endregion // Private member(s)

        #region Constructor(s)
        /// <summary>
        /// Initializes a new instance of the <see cref="AppContext"/> class.
        /// </summary>
        /// <param name="targetAudience">The target audience.</param>
        /// <param name="locale">The locale.</param>
        /// <param name="commonDataPath">The common data path.</param>
        /// <param name="melverexTranslations">The ears translations. Can be passed to reuse existing connection.</param>
        /// <param name="dormerex2Translations">The hialocal translations. Can be passed to reuse existing connection.</param>
        public AppContext(
            string targetAudience, 
            string locale, 
            ICommonDataPath commonDataPath, 
            ITranslations melverexTranslations = null,
            ITranslations dormerex2Translations = null)
        {
            // Values are stored as given with no null checks; the translation properties may be
            // null.
            TargetAudience = targetAudience;
            Locale = locale;
            CommonDataPath = commonDataPath;
            // A null translator makes the environment name service create its own and dispose it;
            // a passed one stays owned by the caller.
            MelverexTranslations = melverexTranslations;
            Dormerex2Translations = dormerex2Translations;
        }

        #endregion // Constructor(s)

        #region Public propert(y)(ies)

        /// <summary>
        /// Gets the target audience.
        /// </summary>
        /// <value>
        /// The target audience.
        /// </value>
        public string TargetAudience { get; }

        /// <summary>
        /// Gets the locale.
        /// </summary>
        /// <value>
        /// The locale.
        /// </value>
        public string Locale { get; }

        /// <summary>
        /// Gets the common data path.
        /// </summary>
        /// <value>
        /// The common data path.
        /// </value>
        public ICommonDataPath CommonDataPath { get; }

        /// <summary>
        /// Gets the Ears Translator.
        /// </summary>
        /// <value>
        /// The Ears Translator.
        /// </value>
        public ITranslations MelverexTranslations { get; }

        /// <summary>
        /// Gets the DORMEREXLocal Translator.
        /// </summary>
        /// <value>
        /// The DORMEREXLocal Translator.
        /// </value>
        public ITranslations Dormerex2Translations { get; }

        #endregion // Public propert(y)(ies)

        #region Public method(s)

        #endregion // Public method(s)

        #region Private method(s)

        #endregion // Private method(s)
    }
}
