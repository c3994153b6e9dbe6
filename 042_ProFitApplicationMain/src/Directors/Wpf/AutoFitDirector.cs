/*
 * Hosts the AutoFit screen as a main fitting director. It builds one AutoFitView and one child
 * composition container the first time each is needed, and takes the AutoFitViewModel from that
 * container. Activation binds the current view model to the view and deactivation unbinds it.
 * While AutoFit is shown, a fixed set of fitting features is turned off. Show records the current
 * preset index and switches to preset 0 synchronously before the base shows the screen. Hide
 * switches back to the recorded index once and then clears it, and the container is disposed
 * together with the director.
 */
using System;
using System.ComponentModel.Composition.Hosting;
using System.Windows;
using ProFit.Application.FittingLogicCore;
using ProFit.Application.FittingViews.AutoFit;
using ProFit.Application.MVC;
using ProFit.Controls.General.WPF;
using ProFit.Framework.Components;
using Zenrovio.Shared.Controls.WPF;

namespace ProFit.Application.Main.Directors.Wpf
{
    public class AutoFitDirector : FittingMainDirector
    {
        /// <summary>
        /// Created on the first CreateViewModel call and reused after that, so every later view
        /// model comes from the same container; Dispose releases it.
        /// </summary>
        private CompositionContainer _container;
        private AutoFitView _mainView;
        /// <summary>
        /// Preset index that was in effect before Show; null means Hide has nothing to restore.
        /// </summary>
        private int? _previousPresetIndex;

        public AutoFitDirector(ProFitFittingController controller) : base(controller)
        {
        }

        public override void Dispose()
        {
            _container?.Dispose();
            base.Dispose();
        }

        public override bool IsFeatureAvailable(FittingFeatures feature)
        {
            // A current view model that is null or is not an AutoFitViewModel counts as not
            // executing.
            bool isExecutingOperation = (CurrentViewModel as AutoFitViewModel)?.IsExecutingOperation == true;
            // A null result means this class makes no decision and the base answers. For example,
            // Save while idle gives null, so the base decides; Save while an operation runs gives
            // false.
            var partialResult = feature switch
            {
                FittingFeatures.Save or FittingFeatures.Print => (bool?)(!isExecutingOperation ? null : false),

                // Disable these features when AutoFit is loaded and don't check the base implementation
                FittingFeatures.BatContinue or FittingFeatures.Cros or FittingFeatures.HideModelWindow or FittingFeatures.PackageInstrumentDeviceComponent => false,

                FittingFeatures.CalculationWindow => false,

                // AutoFit must be equal from both sides, so can't swap:
                FittingFeatures.FittingSide => false,

                // remote fitting features are not supported
                FittingFeatures.RemoteFitting => false,

                // FittingInstruments are not supported:
                FittingFeatures.AccInstrument => false,
                FittingFeatures.MiclabInstrument => false,

                _ => null,
            };

            // The ?? only falls through to the base on null, so an explicit false above is final
            // and the base is never asked.
            return partialResult ?? base.IsFeatureAvailable(feature);
        }

        protected override void ActivateCurrentViewModel()
        {
            // IsActive is set through the ViewModelBase cast, and the view's DataContext is set
            // before the base runs its own activation.
            if (CurrentViewModel is AutoFitViewModel autoFitViewModel)
                ((ViewModelBase)autoFitViewModel).IsActive = true;
            _mainView.DataContext = CurrentViewModel;

            base.ActivateCurrentViewModel();
        }

        public override void Show()
        {
            // Captured before the switch to preset 0 so that Hide can return to it.
            _previousPresetIndex = State.CurrentPresetIndex;
            // AutoFit always runs on the first preset
            AsyncHelper.RunSync(() => State.SetCurrentPresetIndexWithMediationAsync(FeatureSupportedSide, 0));

            base.Show();
        }

        public override void Hide()
        {
            // The pattern only matches a non-null value. Clearing the field afterwards stops a
            // second Hide from switching presets again.
            if (_previousPresetIndex is { } previousPresetIndex)
            {
                AsyncHelper.RunSync(() => State.SetCurrentPresetIndexWithMediationAsync(FeatureSupportedSide, previousPresetIndex));
                _previousPresetIndex = null;
            }

            base.Hide();
        }

        protected override FrameworkElement CreateLowerContent()
        {
            // After the first call, the same view instance is returned every time.
            return _mainView ?? (_mainView = new AutoFitView());
        }

        protected override object CreateViewModel(IServiceProvider serviceProvider)
        {
            // Only the first call creates the container. The provider is cast with as, so a
            // provider of any other type is passed on as null.
            _container ??= _Controller.CreateFittingChildContainer(serviceProvider as DataContextServiceProvider);
            return _container.GetExportedValue<AutoFitViewModel>();
        }

        protected override void DeActivateCurrentViewModel()
        {
            // Clearing DataContext detaches the view's bindings from the view model before the
            // base deactivation runs.
            if (CurrentViewModel is AutoFitViewModel autoFitViewModel)
                ((ViewModelBase)autoFitViewModel).IsActive = false;
            _mainView.DataContext = null;

            base.DeActivateCurrentViewModel();
        }

        protected override string GetTitle()
        {
            return UITranslator.GetString(ProFitStringEnums.ProFitStringKeys.AutoFitCaptionString);
        }

        protected override FittingGraphType GetFittingGraphType()
        {
            return FittingGraphType.AutoFitPrescription;
        }
    }
}
