/*
 * Shows the master list of the simulate-products selection flow. Each Show creates a fresh
 * MasterViewModel over the model's SelectionManager, binds a new MasterView to it and adds the
 * view to InspireView. Each Hide removes that view, disposes the view model and unbinds it.
 */
using ProFit.Application.GlobalViews.SimulateProducts;
using ProFit.Application.MVC;
using System.Windows.Controls;

namespace ProFit.Application.Main.Directors.Wpf
{
    /// <summary>
    /// Director placed in Contents Presenter.
    /// </summary>
    internal class SimulateProductsDirector : AbstractSelectionView, IDirector
    {
        /// <summary>
        /// ViewModel of the Director.
        /// </summary>
        private MasterViewModel _viewModel;
        /// <summary>
        /// Hosting Panel holding the Directors view.
        /// </summary>
        private MasterView _hostPanel;

        public SimulateProductsDirector(SelectionController controller) : base(controller, SelectionViewType.InitialView) { }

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
            _viewModel = new MasterViewModel(Model.SelectionManager);
            _hostPanel = new MasterView();
            _hostPanel.DataContext = _viewModel;
        }

        private void DeactivateViewModel()
        {
            _viewModel.Dispose();
            _viewModel = null;
            _hostPanel.DataContext = null;
        }

        /// <summary>
        /// True only for a boxed SelectionViewType equal to InitialView, the same type passed to
        /// the base constructor; null or any other object gives false.
        /// </summary>
        public override bool IsViewType(object type)
        {
            return type is SelectionViewType && (SelectionViewType)type == SelectionViewType.InitialView;
        }
    }
}
