/*
 * Directs the frequency translation screen, shown with the S-filter graph type. The view model
 * comes from a child container made by the controller, and activation binds it to the view and
 * then passes it both graph view models. While the screen is shown, each graph's current settings
 * are marked unsupported; Hide sets them back to supported. Most button groups, go-to and save are
 * turned off, and the toolbox follows the state's IsToolBoxEnabled setting. Only SInputIsShowing
 * is copied from the other side's view model.
 */
using System;
using System.ComponentModel.Composition;
using System.ComponentModel.Composition.Hosting;
using System.Windows;
using System.Windows.Controls;
using PRINOZO.Common.ComponentFramework.Data;
using ProFit.Application.FittingViews;
using ProFit.Application.FittingViews.FrequencyTranslation;
using ProFit.Application.MVC;
using ProFit.Controls.General.WPF;
using ProFit.Application.FittingLogicCore;
using ProFit.Framework.Components;

namespace ProFit.Application.Main.Directors
{
    public class FrequencyTranslationPanelDirector : FittingMainDirector
    {
        #region Members

        /// <summary>
        /// Set by CreateLowerContent; null before that and after Dispose.
        /// </summary>
        private FrequencyTranslationView _MainPanel = null;
        /// <summary>
        /// Kept so Dispose can release it; null until CreateViewModel runs.
        /// </summary>
        private CompositionContainer _Container;

        #endregion

        #region Methods

        /// <summary>
        /// Returns null before CreateLowerContent and after Dispose.
        /// </summary>
        internal FrequencyTranslationView GetView()
        {
            return _MainPanel;
        }

        #endregion

        #region Constructor
        public FrequencyTranslationPanelDirector(ProFitFittingController controller)
            : base(controller)
        {
        }
        #endregion

        #region Protected Methods

        protected override string GetTitle()
        {
            return UITranslator.GetString(ProFitStringEnums.ProFitStringKeys.stxtFrequencyTranslationTitle);
        }

        /// <summary>
        /// Selects the S-filter graph rather than the base graph type.
        /// </summary>
        protected override FittingGraphType GetFittingGraphType()
        {
            return FittingGraphType.SFilterGraph;
        }

        public override bool IsFeatureAvailable(FittingFeatures feature)
        {
            // The toolbox follows State.IsToolBoxEnabled; the listed button groups, go-to and save
            // are off; other features go to the base.
            switch (feature)
            {
                case FittingFeatures.ToolBox:
                    return State.IsToolBoxEnabled;
                case FittingFeatures.ProFitButtons:
                case FittingFeatures.SideButtons:
                case FittingFeatures.BasicButtons:
                case FittingFeatures.TestBoxButtons:
                case FittingFeatures.GoTo:
                case FittingFeatures.SharedButtons:
                case FittingFeatures.TesterButtons:
                case FittingFeatures.Save:
                    return false;
                default:
                    return base.IsFeatureAvailable(feature);
            }
        }

        protected override FrameworkElement CreateLowerContent()
        {
            _MainPanel = new FrequencyTranslationView();

            // Clears any local Width and Height so the view sizes to its host.
            _MainPanel.ClearValue(Grid.WidthProperty);
            _MainPanel.ClearValue(Grid.HeightProperty);

            return _MainPanel;
        }

        public override void Show()
        {
            if (((WPFMainGraphDecorator)_MainGraphDecorator).LeftGraphViewModel != null)
            {
                ((WPFMainGraphDecorator)_MainGraphDecorator).LeftGraphViewModel.CurrentSettings.CurrentScreenSupportsCurrentSettings = false;
            }
            // Each side is checked separately; a missing graph view model on one side skips only
            // that side.
            if (((WPFMainGraphDecorator)_MainGraphDecorator).RightGraphViewModel != null)
            {
                ((WPFMainGraphDecorator)_MainGraphDecorator).RightGraphViewModel.CurrentSettings.CurrentScreenSupportsCurrentSettings = false;
            }

            // The graph flags are changed before the base Show runs.
            base.Show();
        }

        public override void Hide()
        {
            // The base Hide runs first. The flags are then set to true whatever they held before
            // Show.
            base.Hide();

            if (((WPFMainGraphDecorator)_MainGraphDecorator).LeftGraphViewModel != null)
            {
                ((WPFMainGraphDecorator)_MainGraphDecorator).LeftGraphViewModel.CurrentSettings.CurrentScreenSupportsCurrentSettings = true;
            }
            if (((WPFMainGraphDecorator)_MainGraphDecorator).RightGraphViewModel != null)
            {
                ((WPFMainGraphDecorator)_MainGraphDecorator).RightGraphViewModel.CurrentSettings.CurrentScreenSupportsCurrentSettings = true;
            }
        }

        public override void Dispose()
        {
            if (_MainPanel != null)
            {
                // Only a disposable view model is disposed, but the view is always unbound and
                // dropped.
                if (_MainPanel.DataContext as IDisposable != null)
                {
                    ((IDisposable)_MainPanel.DataContext).Dispose();
                }
                _MainPanel.DataContext = null;
                _MainPanel = null;
            }
            
            // Null-conditional because the container exists only after CreateViewModel.
            _Container?.Dispose();

            base.Dispose();
        }

        /// <summary>
        /// Null when there is no view model or it is of another type.
        /// </summary>
        private FrequencyTranslationViewModel CurrentViewModel
        {
            get
            {
                return base.CurrentViewModel as FrequencyTranslationViewModel;
            }
        }

        protected override object CreateViewModel(IServiceProvider serviceProvider)
        {
            // The provider is cast with as, so a provider of another type reaches the controller
            // as null.
            _Container = _Controller.CreateFittingChildContainer(serviceProvider as DataContextServiceProvider);
            return _Container.GetExportedValue<FrequencyTranslationViewModel>();
        }

        protected override void ActivateCurrentViewModel()
        {
            if (CurrentViewModel != null)
            {
                CurrentViewModel.IsActive = true;
            }
            // Requires _mainPanel, so CreateLowerContent must have run before activation.
            _MainPanel.DataContext = CurrentViewModel;
            base.ActivateCurrentViewModel();

            //Pass graph view models to ourselves for later use
            var visualCuesMediatorManager = _MainGraphDecorator as WPFMainGraphDecorator;
            // The graph view models are handed over only when the decorator is a
            // WPFMainGraphDecorator and a view model exists; either graph may still be null.
            if ((visualCuesMediatorManager != null) && (CurrentViewModel != null))
            {
                CurrentViewModel.FtLeftGraphViewModel = visualCuesMediatorManager.LeftGraphViewModel;
                CurrentViewModel.FtRightGraphViewModel = visualCuesMediatorManager.RightGraphViewModel;
            }
        }

        protected override void DeActivateCurrentViewModel()
        {
            if (CurrentViewModel != null)
            {
                // Only IsActive is cleared; the view stays bound and the base deactivation is not
                // called.
                CurrentViewModel.IsActive = false;
            }
        }

        protected override void CopySettingsFromOtherSideViewModel(object otherSideDataContext)
        {
            if (CurrentViewModel != null)
            {
                // The cast is unchecked, so the other side's data context must be a
                // FrequencyTranslationViewModel.
                CurrentViewModel.SInputIsShowing = ((FrequencyTranslationViewModel)otherSideDataContext).SInputIsShowing;
            }
        }
        #endregion
    }
}
