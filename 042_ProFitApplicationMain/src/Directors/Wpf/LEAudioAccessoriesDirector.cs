/*
 * Drives the LE Audio wireless accessories screen. CreateViewModel builds a child composition
 * container, registers a binaural side provider and the controller in it, and resolves an
 * LEAudioAccessoriesViewModel from it. Activation binds that view model to the view made by
 * CreateLowerContent and sets IsActive; deactivation only clears IsActive.
 */
using System;
using System.ComponentModel.Composition;
using System.ComponentModel.Composition.Hosting;
using System.Windows;
using ProFit.Application.FittingLogicCore;
using ProFit.Application.FittingViews;
using ProFit.Application.FittingViews.WirelessConfiguration.AccessoryViews.LEAudioAccessoryViews;
using ProFit.Application.MVC;
using ProFit.Framework.Communications.FittingInterfacesAndTypes;
using ProFit.Framework.Components;

namespace ProFit.Application.Main.Directors.Wpf
{
    public class LEAudioAccessoriesDirector : NonGraphFittingScreenDirector
    {
        private LEAudioAccessoriesView _mainPanel;

        public LEAudioAccessoriesDirector(ProFitFittingController controller)
            : base(controller)
        {
        }

        protected override string GetTitle()
        {
            return UITranslator.GetString(ProFitStringEnums.ProFitStringKeys.ID_WirelessAccessories);
        }

        private LEAudioAccessoriesViewModel CurrentViewModel => base.CurrentViewModel as LEAudioAccessoriesViewModel;

        protected override object CreateViewModel(IServiceProvider serviceProvider)
        {
            // The `as` cast passes null if the provider is not a DataContextServiceProvider.
            _Container = _Controller.CreateFittingChildContainer(serviceProvider as DataContextServiceProvider);
            // Exported under the contract name InnerSideProvider, so only imports asking for that
            // name get it; the side is fixed to Binaural and the CROS transmitter side is copied
            // once, at creation.
            AttributedModelServices.ComposeExportedValue<ICurrentSideProvider>(_Container, "InnerSideProvider", new DummySideProvider() {
                CurrentSide = FittingSide.Binaural,
                CrosTransmitterSide = this.FittingScreenViewModel.CrosTransmitterSide
            });
            // Makes the fitting controller importable by parts resolved from this container.
            AttributedModelServices.ComposeExportedValue<ProFitFittingController>(_Container, _Controller);
            return _Container.GetExportedValue<LEAudioAccessoriesViewModel>();
        }

        protected override void ActivateCurrentViewModel()
        {
            if (CurrentViewModel != null)
            {
                CurrentViewModel.IsActive = true;
            }

            // Requires CreateLowerContent to have run; a view model of another type binds as null.
            _mainPanel.DataContext = CurrentViewModel;
            base.ActivateCurrentViewModel();
        }

        protected override void DeActivateCurrentViewModel()
        {
            if (CurrentViewModel != null)
            {
                CurrentViewModel.IsActive = false;
            }
        }

        protected override FrameworkElement CreateLowerContent()
        {
            _mainPanel = new LEAudioAccessoriesView
            {
                Width = double.NaN,
                Height = double.NaN,
            };

            return _mainPanel;
        }

        public override bool IsFeatureAvailable(FittingFeatures feature)
        {
            // Real-time accessory is off on this screen; other features fall back to the base
            // director.
            if (feature == FittingFeatures.RealTimeAccessory)
            {
                return false;
            }

            return base.IsFeatureAvailable(feature);
        }
    }
}
