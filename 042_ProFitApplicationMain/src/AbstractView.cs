using System.Windows;
using ProFit.Application.MVC;
using ProFit.Framework.Components;
using ProFit.Controls.CustomMessageCore;
using Shared.Framework.MVVM;

namespace ProFit.Application.Main
{
    /// <summary>
    /// Abstract base for all WPF views.
    /// </summary>
    /// <typeparam name="TModel">The model type for this view.</typeparam>
    /// <typeparam name="TController">The controller type for this view.</typeparam>
    public abstract class AbstractView<TModel, TController, TViewType> : IView<TModel, TController, TViewType>
        where TModel : class
        where TController : Controller<TModel>
    {
        /// <summary>
        /// The main ProFit view.
        /// </summary>
        protected ProFitView InspireView
        {
            // Resolved on every access from the application controller, never stored.
            get { return ProFitController.Instance.View; }
        }

        /// <summary>
        /// Safeguard against double initialization
        /// </summary>
        protected bool _Initialized;

        /// <summary>
        /// Safeguard against refreshing after the view has been disposed
        /// </summary>
        private bool _IsDisposed;

        /// <summary>
        /// Ctor
        /// </summary>
        /// <param name="controller">The view's controller</param>
        protected AbstractView(TController controller, TViewType viewType)
        {
            // Controller and view type are fixed for the view's lifetime.
            _Controller = controller;
            _ViewType = viewType;
        }

        /// <summary>
        /// Gets an identifying nametag for the view attached to the controller.
        /// </summary>
        /// <returns>A nametag string representing the model, controller, and view type.</returns>
        public string GetViewDescription()
        {
            // For example, a FittingViewType of PrimaryView gives "FittingViewType.PrimaryView".
            return $"{typeof(TViewType).Name}.{ViewType.ToString()}";
        }
        #region IView<TController,TModel,TViewType> Members

        public abstract bool IsViewType(object type);

        /// <summary>
        /// Controller for this view.
        /// </summary>
        readonly TController _Controller;

        public TController Controller
        {
            get
            {
                return _Controller;
            }
        }

        /// <summary>
        /// Model attached to this view's controller.
        /// </summary>
        public TModel Model
        {
            get
            {
                return Controller.Model;
            }
        }

        /// <summary>
        /// View type (e.g. main fitting, supplemental, etc.)
        /// </summary>
        readonly TViewType _ViewType;

        public TViewType ViewType
        {
            get { return _ViewType; }
        }

        #endregion

        #region IView Members

        public Controller GetController()
        {
            return Controller;
        }

        public object GetModel()
        {
            return Model;
        }

        public bool IsDisposed
        {
            get
            {
                return _IsDisposed;
            }
        }

        /// <summary>
        /// Only sets the flag; overrides must call base so that IsDisposed turns true.
        /// </summary>
        public virtual void Dispose()
        {
            _IsDisposed = true;
        }

        #endregion
    }
}
