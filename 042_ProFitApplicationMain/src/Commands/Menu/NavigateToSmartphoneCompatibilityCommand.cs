namespace ProFit.Application.Main.Commands.Menu
{
    using Framework.Components;
    using ProFitStringEnums;
    using Resources.GlobalResources;

    internal class NavigateToSmartphoneCompatibilityCommand : NavigateToWebCommandBase
    {
        public NavigateToSmartphoneCompatibilityCommand(UIActionCategory uiActionCategory) 
            : base(uiActionCategory, UIConfigurationFeature.ZenrovioRx) { }

        public override string Caption => UITranslator.GetString(ProFitStringKeys.ZenrovioRxAppCompatibility);

        /// <summary>
        /// The address is resolved through the redirect page, and the command only shows when the
        /// ZenrovioRx feature is configured.
        /// </summary>
        protected override string Url => GetRedirectUrl("ProFitSmartphoneCompatibility.aspx");
    }
}
