/*
 * Drives the available memories screen. It builds a MemoriesView, creates a child composition
 * container on each CreateViewModel call, resolves a MemoriesViewModel from that container and
 * binds the view model to the view while active. Dispose disposes the bound view model, clears the
 * view, then disposes the container before the base.
 */
using System;
using System.ComponentModel.Composition.Hosting;
using System.Windows;
using System.Windows.Controls;

using ProFit.Application.FittingViews;
using ProFit.Application.FittingViews.Memories;

namespace ProFit.Application.Main.Directors.Wpf
{
    public class MemoriesPanelDirector : FittingMainDirector
    {
        public MemoriesPanelDirector(ProFitFittingController controller)
            : base(controller)
        {
        }

        protected override string GetTitle()
        {
            return ProFit.Framework.Components.UITranslator.GetString(ProFitStringEnums.ProFitStringKeys.ID_AvailableMemories);
        }

        /// <summary>
        /// Circuit incompatibility is never reported for this screen.
        /// </summary>
        protected override bool AreCircuitsIncompatible()
        {
            return false;
        }
        protected override FrameworkElement CreateLowerContent()
        {
            _MainPanel = new MemoriesView();

            // ClearValue removes any locally set width and height, so those values come from
            // styles or defaults instead.
            _MainPanel.ClearValue(MemoriesView.WidthProperty);
            _MainPanel.ClearValue(MemoriesView.HeightProperty);

            return _MainPanel;
        }

        public override void Dispose()
        {
            if (_MainPanel != null)
            {
                if (_MainPanel.DataContext is IDisposable)
                {
                    (_MainPanel.DataContext as IDisposable).Dispose();
                }

                _MainPanel.DataContext = null;
                _MainPanel = null;
            }

            // Null when CreateViewModel never ran.
            _Container?.Dispose();

            base.Dispose();
        }

        /// <summary>
        /// Show and Hide add nothing to the base behaviour.
        /// </summary>
        public override void Show()
        {
            base.Show();
        }

        public override void Hide()
        {
            base.Hide();
        }

        private MemoriesViewModel CurrentViewModel
        {
            get { return base.CurrentViewModel as MemoriesViewModel; }
        }

        protected override object CreateViewModel(IServiceProvider serviceProvider)
        {
            // The `as` cast yields null when the provider is not a DataContextServiceProvider;
            // each call replaces the stored container.
            _Container = _Controller.CreateFittingChildContainer(serviceProvider as DataContextServiceProvider);

            return _Container.GetExportedValue<MemoriesViewModel>();
        }

        protected override void ActivateCurrentViewModel()
        {
            if (CurrentViewModel != null)
            {
                CurrentViewModel.IsActive = true;
            }

            // CreateLowerContent must have created the panel first; a view model of another type
            // binds as null.
            _MainPanel.DataContext = CurrentViewModel;

            base.ActivateCurrentViewModel();
        }

        protected override void DeActivateCurrentViewModel()
        {
            // Only IsActive is cleared; the binding remains until Dispose.
            if (CurrentViewModel != null)
            {
                CurrentViewModel.IsActive = false;
            }
        }
        #region Private Properties

        private UserControl _MainPanel;
        private CompositionContainer _Container;

        #endregion
    }
}
