/*
 * Menu command that opens a localized PDF programming guide from the configuration folder by
 * handing its path to ProcessHelper. The folder comes from GetCablesAndConnectorsFolder, using the
 * current audience and locale. If that file is missing, the en folder is tried, and if neither
 * exists a message shows the attempted path. The UI-blocking cursor is set for the whole attempt
 * and restored in a finally block.
 */
namespace ProFit.Application.Main.Commands.Menu
{
    using Framework.Components;
    using Shared.Framework.MVVM;
    using ProFitStringEnums;
    using Framework.Configuration;
    using Resources.GlobalResources;
    using System;
    using System.Globalization;
    using System.IO;
    using Controls.CustomMessageCore;
    using Zenrovio.Shared.Controls.WPF;
    using Zenrovio.Shared.Framework.MVVM;

    internal class NavigateToCablesAndConnectorsCommand : UIConfigurationFeatureCommandBase
    {
        /// <summary>
        /// The format is {folder}\{file}, combined with the config path. For locale nl this yields
        /// Cables\nl\Pro Fit Hearing Aid Programming Guide.pdf under AppPathManager.ConfigPath.
        /// </summary>
        private const string CablesAndConnectionsFNBasePath = @"Cables\{0}\{1}";
        private const string DefaultCablesAndConnectorsFolder = "en";
        private const string CablesAndConnectionsFN = "Pro Fit Hearing Aid Programming Guide.pdf";

        public NavigateToCablesAndConnectorsCommand(UIActionCategory uiActionCategory) 
            : base(uiActionCategory, UIConfigurationFeature.None)
        { 
            // Registers NavigateAway as a blocking category with the base class.
            AddBlockingCategory(UIActionCategory.NavigateAway);
        }

        public override string Caption => UITranslator.GetString(ProFitStringKeys.CablesConnectors);

        public override void Execute(object param)
        {
            try
            {
                // The cursor is set inside the try, so the finally block restores it even when
                // path building, the process start or the message box throws.
                ProFitController.Instance.View.SetCursor(CursorType.UiBlocking);

                string cablesAndConnectionsPath = Path.Combine(AppPathManager.ConfigPath, string.Format(CultureInfo.InvariantCulture, CablesAndConnectionsFNBasePath, GetCablesAndConnectorsFolder(TranslationContext.CurrentTargetAudience, TranslationContext.CurrentLocale), CablesAndConnectionsFN));
                // The localized guide is missing, so the same file name is tried under the default
                // folder. For example, locale de with no Cables\de guide falls back to Cables\en.
                if (!File.Exists(cablesAndConnectionsPath))
                {
                    cablesAndConnectionsPath = Path.Combine(AppPathManager.ConfigPath, string.Format(CultureInfo.InvariantCulture, CablesAndConnectionsFNBasePath, DefaultCablesAndConnectorsFolder, CablesAndConnectionsFN));
                }

                if (File.Exists(cablesAndConnectionsPath))
                {
                    // This flag is shared with the callback below. The first exception passed to
                    // the callback is logged as a warning about opening the file, and every later
                    // one as an error about the RunAs dialog.
                    bool isFirstException = true;

                    ProcessHelper.StartProcessWithRunAsFallback(cablesAndConnectionsPath, null,
                        ex =>
                        {
                            if (isFirstException)
                            {
                                BasicLogManager.GetLogger(GetType()).Warn("Unable to open file; probably no application associated with PDF", ex);
                                isFirstException = false;
                            }
                            else
                            {
                                BasicLogManager.GetLogger(GetType()).Error("Unable to start RunAs dialog", ex);
                            }
                        });
                }
                else
                {
                    // Reached only when both the localized and the en guide are missing. The path
                    // shown is the en path, because the variable was overwritten by the fallback
                    // step.
                    string message = UITranslator.GetString(ProFitStringKeys.UnableToLocateCableConnections) + Environment.NewLine + cablesAndConnectionsPath;
                    string caption = UITranslator.GetString(ProFitStringKeys.ProFit);
                    SimpleCustomWpfMessageBox.Show(message, caption, MessageBoxButtons.Ok, CustomMessageBoxIcon.Question);
                }
            }
            finally
            {
                ProFitController.Instance.View.RestoreCursor(CursorType.UiBlocking);
            }
        }

        /// <summary>
        /// Fetch the folder that should be used on this computer for the Cables and Conections page
        /// based on the Audience and Locale.
        /// ex: 
        /// Audience: Audiologist, Locale: nl
        /// gets translated to: nl
        /// Audience: SyleVo, Locale: en-us
        /// gets translated to: me_en
        /// </summary>
        private string GetCablesAndConnectorsFolder(string audience, string locale)
        {
            // Maps audience and locale to a folder name. For example, audience "SyleVo" with
            // "es" gives "me_es", any other locale for that audience gives "me_en", and "zh-tw"
            // gives "zh".
            string lang;
            if (audience == "SyleVo")
            {
                if(locale == "es")
                {
                    lang = "me_es";
                }
                else
                {
                    lang = "me_en";
                }
            }
            else if(locale == "en-ca")
            {
                // en-ca and en-gb both use the default en folder rather than a folder of their
                // own.
                lang = DefaultCablesAndConnectorsFolder;
            }
            else if(locale == "en-gb")
            {
                lang = DefaultCablesAndConnectorsFolder;
            }
            else if(locale == "nl-be")
            {
                lang = "nl";
            }
            else if(locale == "fr-be")
            {
                lang = "fr";
            }
            else if(locale == "zh-cn")
            {
                lang = "zh";
            }
            else if(locale == "zh-tw")
            {
                lang = "zh";
            }
            else
            {
                // Any locale without an explicit mapping is used as is; for example, de stays de.
                lang = locale;
            }

            // Applied to every branch's result, so a locale passed through unchanged, such as
            // pt-br, becomes pt_br. Fixed names like me_en have no hyphen and are left as they
            // are.
            lang = lang.Replace("-", "_");
            return lang;
        }
    }
}
