using System;

using PRINOZO.VirtualFitting.HearingAid;

using ProFit.Framework.Communications;

namespace ProFit.Application.MVC
{
    /// <summary>The communications view.</summary>
    public interface ICommunicationsView : IView<CommunicationsModel, CommunicationsController, CommunicationsViewType>, IView, IDisposable, ICommunicationsUI, IDefaultReconnectionPlanRetryHandler
    {
        /// <summary>Tells the <see cref="ICommunicationsView"/> that the fitting has terminated. This gives it a chance to close any outstanding dialogs.
        /// Also, if the logic is in a state in which it can't close, the ICommunicationsView will wait until it is in a safe state to close before returning.</summary>
        void OnFittingTerminated();
    }
}
