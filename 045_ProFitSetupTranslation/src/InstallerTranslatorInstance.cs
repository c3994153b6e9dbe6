/*
 * Binds the generic translator base to the installer string-key enum, a fixed software name and
 * the translation files in a dedicated subfolder.
 */
using ProFit.Framework.Components;
using ProFitStringEnums;

namespace ProFit.Setup.Translation;
public class InstallerTranslatorInstance : TranslatorInstanceBase<ProFitInstallerStringKeys>
{
    const string Software = "ProFitInstaller";
    const string TranslationFileSubFolder = "StringsForInstaller";

    public InstallerTranslatorInstance(string targetAudience, string locale) : base(Software, targetAudience, locale, GetTranslationFileFolder(TranslationFileSubFolder))
    {
    }
}
