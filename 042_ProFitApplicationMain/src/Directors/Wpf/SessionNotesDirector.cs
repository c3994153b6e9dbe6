/*
 * Hosts the session notes screen as a non-graph fitting screen. It builds the view and, from a
 * child fitting container, a SessionNotesViewModel that sees a fixed binaural side provider and
 * the controller. Activation marks the view model active and binds it to the view before calling
 * the base; deactivation only marks it inactive. It reports some features as unavailable and
 * circuits as never incompatible.
 */
using ProFit.Application.FittingLogicCore;
using ProFit.Application.FittingViews.SessionNotes;
using ProFit.Application.MVC;
using ProFit.Framework.Components;
using System;
using System.ComponentModel.Composition;
using System.ComponentModel.Composition.Hosting;
using System.Windows;
using System.Windows.Controls;

namespace ProFit.Application.Main.Directors.Wpf
{
    public class SessionNotesDirector : NonGraphFittingScreenDirector
    {
        private SessionNotesView _mainPanel;

        public SessionNotesDirector(ProFitFittingController fittingController) : base(fittingController)
        {
        }

        protected override string GetTitle()
        {
            return UITranslator.GetString(ProFitStringEnums.ProFitStringKeys.Session_Notes);
        }

        private SessionNotesViewModel CurrentViewModel
        {
            get
            {
                return base.CurrentViewModel as SessionNotesViewModel;
            }
        }

        protected override object CreateViewModel(IServiceProvider serviceProvider)
        {
            _Container = _Controller.CreateFittingChildContainer(serviceProvider as DataContextServiceProvider);
            //Provide a dummy side provider for the InnerSideProvider, as we dont want the VM to change contexts
            AttributedModelServices.ComposeExportedValue<ICurrentSideProvider>(_Container, "InnerSideProvider", new DummySideProvider() { CurrentSide = FittingSide.Binaural, CrosTransmitterSide = FittingScreenViewModel.CrosTransmitterSide });
            // Exports the controller itself into the child container, so parts composed from it
            // can import it.
            AttributedModelServices.ComposeExportedValue(_Container, _Controller);

            return _Container.GetExportedValue<SessionNotesViewModel>();
        }

        protected override void ActivateCurrentViewModel()
        {
            if (CurrentViewModel != null)
            {
                CurrentViewModel.IsActive = true;
            }
            // Assigned even when CurrentViewModel is null, which leaves the panel without a data
            // context.
            _mainPanel.DataContext = CurrentViewModel;
            base.ActivateCurrentViewModel();
        }

        /// <summary>
        /// Unlike activation, this does not call the base DeActivateCurrentViewModel and leaves the
        /// panel's DataContext in place.
        /// </summary>
        protected override void DeActivateCurrentViewModel()
        {
            if (CurrentViewModel != null)
            {
                CurrentViewModel.IsActive = false;
            }

        }



        /// <summary>
        /// NaN width and height leave the panel's size unset so it follows its host.
        /// </summary>
        protected override FrameworkElement CreateLowerContent()
        {
            _mainPanel = new SessionNotesView()
            {
                Width = double.NaN,
                Height = double.NaN
            };
            return _mainPanel;

        }

        /// <summary>
        /// SessionNotesFullview, SessionNotes and FreqTransposition are reported unavailable; every
        /// other feature is decided by the base class.
        /// </summary>
        public override bool IsFeatureAvailable(FittingFeatures feature)
        {
            switch (feature)
            {
                case FittingFeatures.SessionNotesFullview:                   // Session Notes Fullscreen mode is not available in all fittings.
                    return false;
                case FittingFeatures.SessionNotes:
                case FittingFeatures.FreqTransposition:
                    return false;
            }
            

            return base.IsFeatureAvailable(feature);
        }

        protected override bool AreCircuitsIncompatible()
        {
            return false;
        }



    }
}
