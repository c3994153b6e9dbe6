/*
 * Hosts the slot-based accessories screen on the binaural side. Show records the current side and,
 * when the fitting supports it, switches to binaural through the controller's side-button
 * gestures. Hide switches back after the base hide has run. The view model comes from a child
 * fitting container given a fixed binaural side provider and the controller. In a binaural
 * fitting, circuits count as incompatible unless both sides expose BLE accessories and share a
 * product profile.
 */
using ProFit.Application.FittingLogicCore;
using ProFit.Application.FittingViews;
using ProFit.Application.FittingViews.WirelessConfiguration;
using ProFit.Application.MVC;
using ProFit.Framework.Components;
using System;
using System.ComponentModel.Composition;
using System.ComponentModel.Composition.Hosting;
using System.Windows;
using PRINOZO.Common.ComponentFramework;
using PRINOZO.VirtualFitting.Features.Accessories;

namespace ProFit.Application.Main.Directors.Wpf
{
    public class SlotBasedAccessoriesDirector : NonGraphFittingScreenDirector
    {
        private SlotBasedAccessoriesView _MainPanel;
        /// <summary>
        /// Saved in Show and restored in Hide; it is never reset, so it keeps the value from the
        /// last Show.
        /// </summary>
        private FittingSide _sideThatWasActiveUponEnteringAccessories;

        public SlotBasedAccessoriesDirector(ProFitFittingController controller) : base(controller)
        {
        }

        protected override string GetTitle()
        {
            return UITranslator.GetString(ProFitStringEnums.ProFitStringKeys.PatientUseTitle);
        }

        protected override FrameworkElement CreateLowerContent()
        {
            _MainPanel = new SlotBasedAccessoriesView();
            _MainPanel.Width = double.NaN;  // Reset Width property
            _MainPanel.Height = double.NaN;
            return _MainPanel;
        }

        /// <summary>
        /// Only a binaural fitting can be incompatible. Example: both sides have BLE accessories
        /// but different product profiles, so isSameProfile is false and the result is true
        /// (incompatible).
        /// </summary>
        protected override bool AreCircuitsIncompatible()
        {
            if (State.SupportedSide == FittingSide.Binaural)
            {
                // A side counts as having BLE accessories only if its accessories component exists
                // and its BleAccessories is non-null, and both sides must meet this.
                var hasBleAccessories = State.LeftContext.MarketedHearingAidController.HearingAidController.VirtualHearingAid.GetComponent<IAccessoriesFeature>()?.BleAccessories != null
                                        && State.RightContext.MarketedHearingAidController.HearingAidController.VirtualHearingAid.GetComponent<IAccessoriesFeature>()?.BleAccessories != null;
                var isSameProfile = State.LeftContext.FittingInstrument.VirtualHearingAid.HearingAidConfiguration.ProductProfile == State.RightContext.FittingInstrument.VirtualHearingAid.HearingAidConfiguration.ProductProfile;
                
                return !hasBleAccessories || !isSameProfile;
            }

            return false;
        }

        public override void Dispose()
        {
            if (_MainPanel != null)
            {
                // Disposes the bound view model if it is disposable, then detaches it; the base
                // Dispose runs whether or not the panel exists.
                if (_MainPanel.DataContext is IDisposable)
                {
                    ((IDisposable)_MainPanel.DataContext).Dispose();
                }
                _MainPanel.DataContext = null;
                _MainPanel = null;
            }
            base.Dispose();
        }

        /// <summary>
        /// The side is captured before switching so that Hide can return to it.
        /// </summary>
        public override void Show()
        {
            _sideThatWasActiveUponEnteringAccessories = State.CurrentSide;
            SetSide(FittingSide.Binaural);
            base.Show();
        }

        /// <summary>
        /// The reverse of Show's order: the base hide runs first, then the saved side is restored.
        /// </summary>
        public override void Hide()
        {
            base.Hide();
            SetSide(_sideThatWasActiveUponEnteringAccessories);
        }

        /// <summary>
        /// Does nothing when the side is already current or is not included in the fitting's
        /// supported side. Otherwise it uses the same controller gesture as the side buttons. Any
        /// value other than the three listed falls through the switch with no effect.
        /// </summary>
        private void SetSide(FittingSide chosenSide)
        {
            if (chosenSide != State.CurrentSide)
            {
                if (State.SupportedSide.IsSideIncluded(chosenSide))
                {
                    switch (chosenSide)
                    {
                        case FittingSide.Binaural:
                            Controller.Gesture_SelectBinauralSideButtonClicked();
                            break;
                        case FittingSide.Left:
                            Controller.Gesture_SelectLeftSideButtonClicked();
                            break;
                        case FittingSide.Right:
                            Controller.Gesture_SelectRightSideButtonClicked();
                            break;
                    }
                }
            }
        }

        private SlotBasedAccessoriesViewModel CurrentViewModel
        {
            get
            {
                return base.CurrentViewModel as SlotBasedAccessoriesViewModel;
            }
        }

        protected override object CreateViewModel(IServiceProvider serviceProvider)
        {
            _Container = _Controller.CreateFittingChildContainer(serviceProvider as DataContextServiceProvider);
            //Provide a dummy side provider for the InnerSideProvider, as we dont want the VM to change contexts
            AttributedModelServices.ComposeExportedValue<ICurrentSideProvider>(_Container, "InnerSideProvider", new DummySideProvider() { CurrentSide = FittingSide.Binaural, CrosTransmitterSide = FittingScreenViewModel.CrosTransmitterSide });
            // Exports the controller into the child container so the view model can import it.
            AttributedModelServices.ComposeExportedValue(_Container, _Controller);

            return _Container.GetExportedValue<SlotBasedAccessoriesViewModel>();
        }

        /// <summary>
        /// The DataContext is assigned even when CurrentViewModel is null, and the base activation
        /// runs afterwards.
        /// </summary>
        protected override void ActivateCurrentViewModel()
        {
            if (CurrentViewModel != null)
            {
                CurrentViewModel.IsActive = true;
            }

            _MainPanel.DataContext = CurrentViewModel;
            base.ActivateCurrentViewModel();
        }

        /// <summary>
        /// Does not call the base DeActivateCurrentViewModel and keeps the panel's DataContext;
        /// that is only cleared in Dispose.
        /// </summary>
        protected override void DeActivateCurrentViewModel()
        {
            if (CurrentViewModel != null)
            {
                CurrentViewModel.IsActive = false;
            }
        }
    }
}
