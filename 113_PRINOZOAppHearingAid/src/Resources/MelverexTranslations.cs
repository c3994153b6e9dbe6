using System.IO;
using PRINOZO.Common.ComponentFramework.Data;

namespace PRINOZO.App.Resources.Main
{
    /// <summary>
    /// The product data's strings (environment names, position labels), kept in the
    /// "MelverexTranslations" folder of the common data path.
    /// </summary>
    public class MelverexTranslations : TranslationsBase
    {
        public MelverexTranslations(string targetAudience, string locale, ICommonDataPath commonDataPath)
            : base("Melverex", targetAudience, locale, Path.Combine(commonDataPath.GetCommonDataPath(), "MelverexTranslations"), null, null)
        {
        }
    }
}
