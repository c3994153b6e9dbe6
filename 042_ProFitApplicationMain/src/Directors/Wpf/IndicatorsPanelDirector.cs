/*
 * Drives the indicators screen: it builds an IndicatorsView as the lower content, resolves an
 * IndicatorsViewModel from a child composition container and binds that view model to the view
 * while active. AddServices creates the container and registers this director in it and in the
 * service provider as the tone-sequence provider, so CreateViewModel relies on AddServices having
 * run first. Sound-card availability is read at construction and again on each default audio
 * device change, and it is pushed into the view model whenever one is current. The tone-sequence
 * members forward to the GenerateToneSequenceManager of State's fitting data manager.
 */
namespace ProFit.Application.Main.Directors.Wpf
{
    using System;
    using System.Windows;

    using ProFit.Application.FittingViews.Indicators;
    using ProFit.Application.FittingViews;
    using ProFit.Application.MVC;
    using ProFit.Framework.Communications.FittingInterfacesAndTypes;
    using ProFit.Framework.Communications;
    using ProFit.Framework.Components;
    using System.ComponentModel.Composition;
    using PRINOZO.Common.ComponentFramework.Data;
    using ProFit.Application.Main.MediaPlayer;
    using NAudio.CoreAudioApi;
    using ProFit.Application.FittingLogicCore;

    /// <summary>
    /// Exports this class and any class derived from it under the IGenerateToneSequenceProvider
    /// contract to MEF catalogs that scan it.
    /// </summary>
    [InheritedExport(typeof(IGenerateToneSequenceProvider))]
    internal class IndicatorsPanelDirector : NonGraphFittingScreenDirector, IGenerateToneSequenceProvider
    {
        public IndicatorsPanelDirector(ProFitFittingController controller)
            : base(controller)
        {
            _MainPanel = null;
            _soundAvailable = MediaPlayerManager.IsSoundCardValid;

            // The handler is attached to a singleton notifier, which keeps this director reachable
            // until Dispose detaches it.
            ProFitController.Instance.AudioDeviceChangeNotifier.DefaultDeviceChanged += AudioDeviceChangeNotifierOnDefaultDeviceChanged;
        }

        /// <summary>
        /// All event arguments are ignored; a default-device change for any data flow or role
        /// re-reads sound-card validity.
        /// </summary>
        private void AudioDeviceChangeNotifierOnDefaultDeviceChanged(DataFlow dataflow, Role devicerole, string defaultdeviceid)
        {
            _soundAvailable = MediaPlayerManager.IsSoundCardValid;

            // CurrentViewModel is null when nothing is active or the current view model is not an
            // IndicatorsViewModel; the field still holds the value for the next activation.
            if (CurrentViewModel != null)
            {
                CurrentViewModel.SetSoundAvailable(_soundAvailable);
            }
        }

        protected override string GetTitle()
        {
            return UITranslator.GetString(ProFitStringEnums.ProFitStringKeys.ID_Indicators);
        }

        protected override FrameworkElement CreateLowerContent()
        {
            // NaN width and height mean automatic sizing in WPF, so the view takes its size from
            // its content and container.
            _MainPanel = new IndicatorsView
            {
                Width = double.NaN,
                Height = double.NaN,
            };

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

            ProFitController.Instance.AudioDeviceChangeNotifier.DefaultDeviceChanged -= AudioDeviceChangeNotifierOnDefaultDeviceChanged;

            base.Dispose();
        }

        protected override void AddServices(DataContextServiceProvider serviceProvider)
        {
            // CreateViewModel resolves the view model from this field, so this method must run
            // before it.
            this._Container = _Controller.CreateFittingChildContainer(serviceProvider);
            // Parts resolved from this container that import IGenerateToneSequenceProvider receive
            // this director instance.
            AttributedModelServices.ComposeExportedValue<ProFit.Application.FittingViews.IGenerateToneSequenceProvider>(this._Container, this);

            base.AddServices(serviceProvider);

            serviceProvider.AddService<IGenerateToneSequenceProvider>(this);

            serviceProvider.AddService<ICommunicationsServiceProvider>(this.State.FittingDataManager.CommServices);
        }

        private IndicatorsViewModel CurrentViewModel
        {
            get { return base.CurrentViewModel as IndicatorsViewModel; }
        }

        protected override object CreateViewModel(IServiceProvider serviceProvider)
        {
            return this._Container.GetExportedValue<IndicatorsViewModel>();
        }

        protected override void ActivateCurrentViewModel()
        {
            if (CurrentViewModel != null)
            {
                CurrentViewModel.IsActive = true;
            }

            // _MainPanel must already exist from CreateLowerContent; a view model of another type
            // binds as null.
            _MainPanel.DataContext = CurrentViewModel;

            if (CurrentViewModel != null)
            {
                // Pushes the latest sound-card state so a newly created view model starts in sync.
                CurrentViewModel.SetSoundAvailable(_soundAvailable);
            }

            base.ActivateCurrentViewModel();
        }

        protected override void DeActivateCurrentViewModel()
        {
            // Only the IsActive flag is cleared; the view model stays bound as DataContext.
            if (CurrentViewModel != null)
            {
                CurrentViewModel.IsActive = false;
            }
        }

        public override bool IsFeatureAvailable(FittingFeatures feature)
        {
            // Real-time accessory is switched off on this screen; every other feature is decided
            // by the base director.
            if (feature == FittingFeatures.RealTimeAccessory)
            {
                return false;
            }

            return base.IsFeatureAvailable(feature);
        }

        #region IGenerateToneSequenceProvider Members

        public IFeatureCommandExecutor ToneSequenceGenerator
        {
            get { return this.GenerateToneSequenceManager.ToneSequenceGenerator; }
        }

        public void SetIndicatorGroupName(PRINOZO.Common.ComponentFramework.Data.Side side, string indicatorGroupName)
        {
            this.GenerateToneSequenceManager.SetIndicatorGroupName(side, indicatorGroupName);
        }

        public void SetIsVoice(PRINOZO.Common.ComponentFramework.Data.Side side, bool isVoice)
        {
            this.GenerateToneSequenceManager.SetIsVoice(side, isVoice);
        }

        /// <summary>
        /// Each access reads the manager from State again, so the forwarding members act on the
        /// current fitting data manager.
        /// </summary>
        private GenerateToneSequenceManager GenerateToneSequenceManager
        {
            get { return this.State.FittingDataManager.GenerateToneSequenceManager; }
        }
        #endregion

        #region Private Properties

        private IndicatorsView _MainPanel;
        private bool _soundAvailable;

        #endregion
    }
}
