/*
 * Drives the experience manager dialog. The panel is built once in the constructor, and each Show
 * made while the dialog is not yet showing puts the panel into the dialog and binds a fresh view
 * model from a new fitting child container. Hide unbinds and deactivates that view model, the
 * model's close command force-closes the dialog, and Dispose releases the last container.
 */
using System;
using System.ComponentModel.Composition.Hosting;
using System.Windows.Controls;
using PRINOZO.FCP.Programmers;
using ProFit.Application.Main.Dialogs;
using ProFit.Application.FittingViews.ExperienceManager;
using ProFit.Framework.Components;

namespace ProFit.Application.Main.Directors.Wpf
{
    public class ExperienceManagerDirector : FittingDirector
    {
        private ExperienceManagerPanel _mainPanel;
        private ExperienceManagerViewModel _viewModel;
        private DataContextServiceProvider _serviceProvider;
        private CompositionContainer _Container;


        public ExperienceManagerDirector(WPFFittingDialog parentDialog)
            : base(parentDialog)
        {
            parentDialog.Title = UITranslator.GetString(ProFitStringEnums.ProFitStringKeys.ExperienceManagerTitle);
            _mainPanel = new ExperienceManagerPanel();
        }

        public override void Show()
        {
            // Guarding on IsShowing keeps a repeated Show from creating another container and
            // subscribing the close handler again.
            if (!IsShowing)
            {
                Dialog.Content = _mainPanel;
                ActivateViewModel();
            }

            base.Show();
        }

        public override void Hide()
        {
            DeactivateViewModel();
            base.Hide();
        }

        private void ActivateViewModel()
        {
            // The container from an earlier show is disposed before it is replaced; the last one is
            // disposed in Dispose.
            _Container?.Dispose();
            _Container = _Controller.CreateFittingChildContainer();
            _serviceProvider = _Container.GetExportedValue<DataContextServiceProvider>();
            _viewModel = _Container.GetExportedValue<ExperienceManagerViewModel>();

            _viewModel.CloseCommandExecuted += _viewModel_CloseCommandExecuted;
            _viewModel.IsActive = true;

            // The panel is bound last, so it only sees the view model after the close handler is
            // attached and IsActive is set.
            _mainPanel.DataContext = _viewModel;
        }

        void _viewModel_CloseCommandExecuted(object sender, EventArgs e)
        {
            Dialog.ForceClose();
        }

        /// <summary>
        /// This requires ActivateViewModel to have run, because _viewModel is used without a null
        /// check.
        /// </summary>
        private void DeactivateViewModel()
        {
            _mainPanel.DataContext = null;
            _viewModel.IsActive = false;
        }

        public override void Dispose()
        {
            _Container?.Dispose();

            base.Dispose();
        }
    }
}
