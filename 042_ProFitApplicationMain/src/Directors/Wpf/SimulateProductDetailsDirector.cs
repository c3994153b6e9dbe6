/*
 * Shows the product detail view of the simulate-products selection flow. Each Show creates a fresh
 * DetailViewModel from the model, binds a new DetailView to it and adds the view to InspireView.
 * Each Hide removes that view, disposes the view model and unbinds it.
 */
using ProFit.Application.GlobalViews.SimulateProducts.DetailView;
using ProFit.Application.MVC;
using System.Windows.Controls;

namespace ProFit.Application.Main.Directors.Wpf
{
    /// <summary>
    /// Director placed in Contents Presenter.
    /// </summary>
    internal class SimulateProductDetailsDirector : AbstractSelectionView
    {
        /// <summary>
        /// ViewModel of the Director.
        /// </summary>
        private DetailViewModel _viewModel;
        /// <summary>
        /// Hosting Panel holding the Directors view.
        /// </summary>
        private DetailView _hostPanel;

        /// <summary>
        /// The base is given SelectionViewType.InitialView, while IsViewType below matches only
        /// OrderPromptView.
        /// </summary>
        public SimulateProductDetailsDirector(SelectionController controller) : base(controller, SelectionViewType.InitialView) { }

        /// <summary>
        /// The IView overloads run the base transition first, then the parameterless Show or Hide
        /// that builds or tears down the content.
        /// </summary>
        public override void Show(IView oldView)
        {
            base.Show(oldView);

            Show();
        }

        public override void Hide(IView newView)
        {
            base.Hide(newView);

            Hide();
        }

        public void Show()
        {
            ActivateViewModel();
            InspireView.AddContent(_hostPanel);
        }

        /// <summary>
        /// Needs a prior Show: DeactivateViewModel dereferences _viewModel, which it then leaves
        /// null.
        /// </summary>
        public void Hide()
        {
            InspireView.RemoveContent(_hostPanel);
            DeactivateViewModel();
        }

        private void ActivateViewModel()
        {
            _viewModel = new DetailViewModel(Model);
            _hostPanel = new DetailView();
            _hostPanel.DataContext = _viewModel;
        }

        private void DeactivateViewModel()
        {
            _viewModel.Dispose();
            _viewModel = null;
            _hostPanel.DataContext = null;
        }

        /// <summary>
        /// True only for a boxed SelectionViewType equal to OrderPromptView; any other object,
        /// including null, gives false.
        /// </summary>
        public override bool IsViewType(object type)
        {
            return type is SelectionViewType && (SelectionViewType)type == SelectionViewType.OrderPromptView;
        }
    }
}
