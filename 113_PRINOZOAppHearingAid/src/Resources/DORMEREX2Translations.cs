namespace PRINOZO.App.Resources.Main
{
    /// <summary>
    /// The fitting library's strings, kept in the folder the caller names.
    /// </summary>
    public class DORMEREX2Translations : TranslationsBase
    {
        public DORMEREX2Translations(string targetAudience, string locale, string translationFileFolder)
            : base("DORMEREX2", targetAudience, locale, translationFileFolder, null, null)
        {
        }
    }
}
