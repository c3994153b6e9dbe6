namespace ProFit.Application.Main.Commands.Menu
{
    using Framework.Components;
    using ProFitStringEnums;
    using Resources.GlobalResources;

    internal class NavigateToZenrovioOnlineCommand : NavigateToWebCommandBase
    {
        public NavigateToZenrovioOnlineCommand(UIActionCategory uiActionCategory) 
            : base(uiActionCategory, UIConfigurationFeature.ZenrovioOnline) { }

        public override string Caption => UITranslator.GetString(ProFitStringKeys.ZenrovioPro);

        /// <summary>
        /// The online page is resolved through the redirect page, and the command is gated by the
        /// ZenrovioOnline feature.
        /// </summary>
        protected override string Url => GetRedirectUrl("OnlinePage.aspx");
    }
}
