/*
 * Ties the welcome model and view to the application controller, which it passes to the base
 * controller as parent. Every view, whatever view type is requested, comes from the application
 * singleton's view factory.
 */
using ProFit.Framework.Components;
using ProFit.Framework.Preferences;
using ProFit.Application.FittingLogicCore;
using PRINOZO.VirtualFitting.ComponentFramework.Data;
using Shared.Framework.Components;

namespace ProFit.Application.MVC
{
    public class WelcomeController : Controller<WelcomeModel, IWelcomeView, WelcomeViewType, AppController>
    {
        public WelcomeController(AppController parent) : base(parent) { }

        protected override IWelcomeView CreateView(WelcomeViewType viewType)
        {
            return AppController.Instance.ViewFactory.CreateWelcomeView(this);
        }
    }
}
