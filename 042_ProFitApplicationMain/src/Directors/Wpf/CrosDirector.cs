/*
 * Hosts the CROS screen as a main fitting director. Each CreateLowerContent call builds a new
 * CrosView, and each CreateViewModel call builds a new child container and takes a CrosViewModel
 * from it. Activation marks the view model active and binds it to the view before the base
 * activation runs; deactivation only marks it inactive. The container held in the field is
 * disposed together with the director.
 */
using System;
using System.ComponentModel.Composition.Hosting;
using System.Windows;
using ProFit.Application.FittingViews.Cros;
using ProFit.Controls.General.WPF;
using ProFit.Framework.Components;
using Zenrovio.Shared.Controls.WPF;

namespace ProFit.Application.Main.Directors.Wpf
{
    public class CrosDirector : FittingMainDirector
    {
        private CrosView _mainPanel;
        private CompositionContainer _container;

        public CrosDirector(ProFitFittingController controller) : base(controller)
        {
        }

        protected override string GetTitle()
        {
            return UITranslator.GetString(ProFitStringEnums.ProFitStringKeys.CROSMainWindowTitle);
        }

        protected override FrameworkElement CreateLowerContent()
        {
            _mainPanel = new CrosView();
            return _mainPanel;
        }

        protected override object CreateViewModel(IServiceProvider serviceProvider)
        {
            // The provider is cast with as, so a provider of any other type is passed on as null.
            _container = _Controller.CreateFittingChildContainer(serviceProvider as DataContextServiceProvider);
            return _container.GetExportedValue<CrosViewModel>();
        }

        protected override void ActivateCurrentViewModel()
        {
            // The view field is read here, so CreateLowerContent must have run before activation.
            if (CurrentViewModel is not null)
                ((ViewModelBase)CurrentViewModel).IsActive = true;
            _mainPanel.DataContext = CurrentViewModel;

            base.ActivateCurrentViewModel();
        }

        protected override void DeActivateCurrentViewModel()
        {
            if (CurrentViewModel is not null)
                ((ViewModelBase)CurrentViewModel).IsActive = false;
        }

        public override void Show()
        {
            base.Show();
        }

        public override void Hide()
        {
            base.Hide();
        }

        public override void Dispose()
        {
            _container?.Dispose();
            base.Dispose();
        }

        /// <summary>
        /// Narrows the base view model to CrosViewModel; the result is null when the base holds
        /// another type or nothing.
        /// </summary>
        private CrosViewModel CurrentViewModel
        {
            get { return base.CurrentViewModel as CrosViewModel; }
        }
    }
}
