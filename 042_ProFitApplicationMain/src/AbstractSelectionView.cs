/*
 * Base for selection views: it passes the controller and view type through to AbstractView and
 * adds empty virtual Show and Hide hooks.
 */
namespace ProFit.Application.Main
{
    using System.Windows.Controls;
    using ProFit.Application.Main.Directors;
    using ProFit.Application.MVC;
    using ProFit.Framework.Components;

    /// <summary>
    /// Abstract base for Selection Views
    /// </summary>
    public abstract class AbstractSelectionView : AbstractView<SelectionModel, SelectionController, SelectionViewType>, ISelectionView, IDirector
    {
        protected AbstractSelectionView(SelectionController controller, SelectionViewType viewType)
            : base(controller, viewType)
        {
        }

        #region ISelectionView Members

        /// <summary>
        /// Does nothing here; subclasses override it to react when they replace oldView.
        /// </summary>
        public virtual void Show(IView oldView)
        {
        }

        /// <summary>
        /// Does nothing here; subclasses override it to react when newView replaces them.
        /// </summary>
        public virtual void Hide(IView newView)
        {
        }

        #endregion
    }
}
