/*
 * Asks the user, through translated message boxes, whether to turn on auto sleep or tinnitus
 * stimulus when the two would clash, and checks every fitting instrument's features to see whether
 * either is currently on. Both prompts decide acceptance the same way, by comparing the text the
 * dialog returns with the translated accept label. Only the auto-sleep prompt tells listeners
 * about a refusal. The two checks read the injected fitting model's instruments on each call and
 * keep no results between calls.
 */
namespace ProFit.Application.Main.FittingViewsServices
{
    using System;
    using System.ComponentModel.Composition;
    using System.Linq;

    using PRINOZO.VirtualFitting.Features.Tinnitus;

    using ProFit.Application.FittingViews;
    using ProFit.Application.MVC;
    using ProFit.Controls.CustomMessageCore;
    using ProFit.Framework.Components;

    [Export(typeof(IPromptForAutoSleepTinnitusConflict))]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    public class PromptForAutoSleepTinnitusConflict : IPromptForAutoSleepTinnitusConflict
    {
        /// <summary>
        /// Injected through the importing constructor; both feature checks query its instrument
        /// list on every call.
        /// </summary>
        private readonly FittingModel _fittingModel;

        /// <summary>
        /// Initializes a new instance of the <see cref="PromptForAutoSleepTinnitusConflict"/> class.
        /// </summary>
        /// <param name="fittingModel">FittingModel object representing overall model state</param>
        [ImportingConstructor]
        public PromptForAutoSleepTinnitusConflict(FittingModel fittingModel)
        {
            this._fittingModel = fittingModel;
        }

        /// <summary>
        /// Raised only by ShowPromptToAcceptAutoSleepEnable, whenever the dialog returns any text
        /// other than the accept label.
        /// </summary>
        public event EventHandler AutoSleepPromptDeclined;

        public bool ShowPromptToAcceptAutoSleepEnable()
        {
            var yesString = UITranslator.GetString(ProFitStringEnums.ProFitStringKeys.GlobalLanguage_String111);
            var response = SimpleCustomWpfMessageBox.ShowWithCustomButtons(
                UITranslator.GetString(ProFitStringEnums.ProFitStringKeys.GlobalLanguage_String2500),
                UITranslator.GetString(ProFitStringEnums.ProFitStringKeys.GlobalLanguage_String1000),
                yesString,
                true,
                UITranslator.GetString(ProFitStringEnums.ProFitStringKeys.GlobalLanguage_String9000),
                false,
                CustomMessageBoxIcon.CMB_INFORMATION,
                "AutoSleepTinnitusConflictResponseDialog"
            );

            // The same translated string is passed as the button label and used here for the
            // comparison, so only that button counts as acceptance.
            var shouldAcceptAutoSleep = response == yesString;

            if (!shouldAcceptAutoSleep)
            {
                // With no subscribers the null-conditional call does nothing, and the method still
                // returns false.
                this.AutoSleepPromptDeclined?.Invoke(this, new EventArgs());
            }

            return shouldAcceptAutoSleep;
        }

        public bool IsTinnitusEnabledInAnyMemory()
        {
            // True as soon as one instrument has a tinnitus component with at least one preset
            // whose stimulus is enabled; an empty instrument list gives false.
            return this._fittingModel.FittingInstruments.Any(fi =>
            {
                var tinnitusFeatureSet = fi.VirtualHearingAid?.GetComponent<PRINOZO.VirtualFitting.Features.Tinnitus.ITinnitusFeature>();

                // Comparing with true turns the null from a missing hearing aid or component into
                // false.
                return tinnitusFeatureSet?.FeaturePresets.Any(x => x.IsStimulusEnabled()) == true;
            });
        }

        public bool IsAutoSleepEnabled()
        {
            return this._fittingModel.FittingInstruments.Any(fi =>
            {
                // Any missing link in this chain gives null, which becomes false below; for
                // example, one instrument reporting true and another lacking the feature still
                // makes the result true.
                bool? autoSleepEnabled = fi.VirtualHearingAid?
                    .GetComponent<PRINOZO.VirtualFitting.Features.PowerManagement.IPowerManagementFeature>()?
                    .IsAutoSleepEnabled?
                    .Position;
                return autoSleepEnabled.GetValueOrDefault();
            });
        }

        public bool ShowPromptToAcceptTinnitusEnable()
        {
            var yesString = UITranslator.GetString(ProFitStringEnums.ProFitStringKeys.GlobalLanguage_String111);
            var response = SimpleCustomWpfMessageBox.ShowWithCustomButtons(
                UITranslator.GetString(ProFitStringEnums.ProFitStringKeys.GlobalLanguage_String3000),
                UITranslator.GetString(ProFitStringEnums.ProFitStringKeys.GlobalLanguage_String2805),
                yesString,
                true,
                UITranslator.GetString(ProFitStringEnums.ProFitStringKeys.GlobalLanguage_String9000),
                false,
                CustomMessageBoxIcon.CMB_INFORMATION,
                "TinnitusAutoSleepConflictResponseDialog"
            );
            // Same accept test as the auto-sleep prompt, but a refusal here raises no event.
            return response == yesString;
        }
    }
}
