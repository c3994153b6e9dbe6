/*
 * Hosts the tinnitus accordion fitting screen. CreateLowerContent builds the panel.
 * CreateViewModel gives the graph decorator the shared cues mediator, creates a child composition
 * container, registers this director in it as the visual-cues mediator service, and resolves the
 * view model from that container. On activation, the view model and every instrument's tinnitus
 * play/pause manager are flagged active; deactivation clears both. Dispose resets the shared
 * mediator and the static accordion section before the container is disposed.
 */
using System;
using System.ComponentModel.Composition.Hosting;
using System.Windows;
using System.Windows.Controls;

using ProFit.Application.FittingLogicCore;
using ProFit.Application.FittingViews.FineTuning;
using ProFit.Application.FittingViews.FittingGraphs;
using ProFit.Application.FittingViews.Tinnitus;
using ProFit.Application.MVC;
using ProFit.Framework.Components;
using ProFit.Framework.Configuration;

namespace ProFit.Application.Main.Directors.Wpf
{
    public class TinnitusAccordionDirector : FittingMainDirector
    {

        private CompositionContainer _container;
        private UserControl _mainPanel;

        public TinnitusAccordionDirector(ProFitFittingController 
                                             controller)
            : base(controller)
        {
        }

        protected override string GetTitle()
        {
            // The title comes from the translated string table rather than being a fixed text.
            return UITranslator.GetString(ProFitStringEnums.ProFitStringKeys.Tinnitus_Accordion_AccordionViewTitle);
        }

        protected override FittingGraphType GetFittingGraphType()
        {
            // This tells the fitting main director to use the tinnitus graph type for this screen.
            return FittingGraphType.Tinnitus;
        }

        protected override bool AreCircuitsIncompatible() => false;

        #region Create

        protected override FrameworkElement CreateLowerContent()
        {
            _mainPanel = new TinnitusAccordionView();
            return _mainPanel;
        }

        protected override object CreateViewModel(IServiceProvider serviceProvider)
        {
            // The decorator receives the process-wide TinnitusCuesMediator singleton, the same
            // instance that Dispose resets.
            _MainGraphDecorator.SetTinnitusCuesMediator(TinnitusCuesMediator.Instance);
            _container = _Controller.CreateFittingChildContainer(serviceProvider as DataContextServiceProvider);
            // The director must be composed into the container before GetExportedValue below, so
            // that parts created from the container, such as the view model, can import it as
            // IVisualCuesMediatorService.
            System.ComponentModel.Composition.AttributedModelServices.ComposeExportedValue<IVisualCuesMediatorService>(_container, this);
            return _container.GetExportedValue<TinnitusAccordionViewModel>();
        }

        #endregion

        private TinnitusAccordionViewModel CurrentViewModel => base.CurrentViewModel as TinnitusAccordionViewModel;

        protected override void ActivateCurrentViewModel()
        {
            if (CurrentViewModel != null)
                CurrentViewModel.IsActive = true;
            // _mainPanel exists only after CreateLowerContent has run.
            _mainPanel.DataContext = CurrentViewModel;

            // Convert projects each fitting instrument to its play/pause manager, and every
            // manager is marked as having the tinnitus view active.
            _Controller.Model.FittingInstruments.Convert(fi => fi.TinnitusManager.TinnitusPlayPauseManager)
                                                 .ForEach(tpm => tpm.IsTinnitusViewActive = true);

            base.ActivateCurrentViewModel();
        }

        protected override void DeActivateCurrentViewModel()
        {
            // The managers are cleared before the view model is deactivated, which is the reverse
            // of the order used during activation.
            _Controller.Model.FittingInstruments.Convert(fi => fi.TinnitusManager.TinnitusPlayPauseManager)
                                            .ForEach(tpm => tpm.IsTinnitusViewActive = false);

            if (CurrentViewModel != null)
            {
                CurrentViewModel.IsActive = false;
            }
            base.DeActivateCurrentViewModel();
        }

        public override void Dispose()
        {
            TinnitusCuesMediator.Instance.Reset();
            // AccordionSectionType is static and shared by all instances, so resetting it to its
            // default means the next accordion does not reopen the section used last.
            TinnitusAccordionViewModel.AccordionSectionType = default(TinnitusAccordionSectionType);
            base.Dispose();
            // _container is null if CreateViewModel never ran, so the null-conditional call skips
            // disposal in that case.
            _container?.Dispose();
            base.Dispose();
        }

        public override bool IsFeatureAvailable(FittingFeatures feature)
        {
            // The listed features are reported as unavailable on this screen. Every other feature
            // falls through to the base director's answer.
            switch (feature)
            {
                case FittingFeatures.FullScreenMode:
                case FittingFeatures.Tinnitus:
                case FittingFeatures.TinnitusCustomStimulusPrompt:
                case FittingFeatures.VisualCueOverlay:
                case FittingFeatures.RecWavPlay:
                case FittingFeatures.TinnitusNarrowbandNoise:
                case FittingFeatures.Gains:
                    return false;
                default:
                    return base.IsFeatureAvailable(feature);
            }
        }
    }
}
