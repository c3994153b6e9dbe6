/*
 * MEF part that reports whether a fitting side was originally live by reading that flag from the
 * controller model's context for the side; each import gets its own instance.
 */
using System.ComponentModel.Composition;
using ProFit.Application.FittingViews;
using Fw = ProFit.Framework.Components;

namespace ProFit.Application.Main.FittingViewsServices
{
    [Export(typeof(IWasSideOriginallyLiveProvider))]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    public class WasSideOriginallyLiveProvider : IWasSideOriginallyLiveProvider
    {
        #region IWasSideOriginallyLiveProvider Members

        /// <summary>
        /// Filled in by MEF during composition; WasSideOriginallyLive needs it set before it is
        /// called.
        /// </summary>
        [Import]
        public ProFitFittingController FittingController { get; set; }

        public bool WasSideOriginallyLive(Fw.FittingSide side)
        {
            return FittingController.Model.SideContexts[side].WasSideOriginallyLive;
        }

        #endregion
    }
}
