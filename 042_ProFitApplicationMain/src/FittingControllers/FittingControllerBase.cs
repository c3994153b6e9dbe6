using ProFit.Application.MVC;
using System.ComponentModel;

namespace ProFit.Application.Main.FittingControllers
{
    /// <summary>
    /// Base for an object that lives across the whole fitting.
    /// </summary>
    public class FittingControllerBase : Component, IFittingPanelController
    {
        /// <summary>
        /// Adds itself to the given container, so it is disposed together with that container.
        /// </summary>
        public FittingControllerBase(IContainer container)
        {
            container.Add(this);
        }

        /// <summary>
        /// Does nothing by default; derived controllers override it to react to changes.
        /// </summary>
        public virtual void Update(FittingModel state, ProFitFittingController mainController)
        {
        }
    }
}
