/*
 * Shows a translated message box asking whether data logging should be disabled and returns the
 * user's choice as a boolean.
 */
namespace ProFit.Application.Main.FittingViewsServices
{
    using System.ComponentModel.Composition;

    using ProFit.Application.FittingViews;
    using ProFit.Controls.CustomMessageCore;
    using ProFit.Framework.Components;

    [Export(typeof(IPromptForDataLoggingDisable))]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    public class PromptForDataLoggingDisable : IPromptForDataLoggingDisable
    {
        [ImportingConstructor]
        public PromptForDataLoggingDisable()
        {
        }

        public bool ShowPromptToDisableDataLogging()
        {
            // Returns true for any response except the text of the fifth-argument button, so only
            // that button counts as a refusal; the translation is looked up twice, once for the
            // label and once for the comparison.
            return SimpleCustomWpfMessageBox.ShowWithCustomButtons(
                UITranslator.GetString(ProFitStringEnums.ProFitStringKeys.N_phrase_String10111),
                UITranslator.GetString(ProFitStringEnums.ProFitStringKeys.N_phrase_String10112),
                UITranslator.GetString(ProFitStringEnums.ProFitStringKeys.N_phrase_String10113),
                true,
                UITranslator.GetString(ProFitStringEnums.ProFitStringKeys.GlobalLanguage_String5560),
                false,
                CustomMessageBoxIcon.CMB_INFORMATION,
                "DataLoggingDisableResponseDialog"
            ) != UITranslator.GetString(ProFitStringEnums.ProFitStringKeys.GlobalLanguage_String5560);
        }
    }
}
