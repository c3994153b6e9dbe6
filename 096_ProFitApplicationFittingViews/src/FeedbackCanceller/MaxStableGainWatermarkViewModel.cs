/*
 * Builds the overlay messages shown on one side's max stable gain graph. While active it listens
 * to the instrument's fitting data and live/disconnected events and rebuilds its messages on them.
 * Each rebuild starts from an empty list, adds a connection or demo message, then adds an
 * "unavailable" message when the spectra cannot be shown. The graph view model switches IsActive
 * with its own activation and also calls RefreshWatermarks on every Refresh.
 */
using ProFit.Application.FittingLogicCore;
using ProFit.Application.FittingViews;
using ProFit.Framework.Components;
using Zenrovio.Shared.Framework.MVVM;
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using System.Text;
using ProFitStringEnums;

namespace ProFit.Application.FittingViews.FeedbackCanceller
{
    public class MaxStableGainWatermarkViewModel : BinauralFittingViewModel
    {
        public MaxStableGainWatermarkViewModel(IFittingViewModelContext vmContext, IWasSideOriginallyLiveProvider wasSideOriginallyLiveProvider, FittingSide side)
            : base(vmContext)
        {
            Side = side;
            WasSideOriginallyLiveProvider = wasSideOriginallyLiveProvider;
        }

        public FittingSide Side { get; }
        public IWasSideOriginallyLiveProvider WasSideOriginallyLiveProvider { get; }
        public string[] Strings { get; set; }

        private IFittingInstrument FittingInstrument { get { return Instruments[Side]; } }

        /// <summary>
        /// Subscribes, then refreshes at once so the text is current as soon as the view becomes
        /// active.
        /// </summary>
        protected override void SetActive()
        {
            base.SetActive();
            FittingInstrument.FittingDataChanged += FittingDataChanged;
            FittingInstrument.LiveDisconnectedModeChanged += FittingInstrument_LiveDisconnectedModeChanged;
            RefreshWatermarks();
        }

        /// <summary>
        /// Unsubscribes before the base deactivation, matching the subscriptions made in SetActive.
        /// </summary>
        protected override void SetInactive()
        {
            FittingInstrument.FittingDataChanged -= FittingDataChanged;
            FittingInstrument.LiveDisconnectedModeChanged -= FittingInstrument_LiveDisconnectedModeChanged;
            base.SetInactive();
        }

        private void FittingInstrument_LiveDisconnectedModeChanged(object sender, EventArgs e)
        {
            RefreshWatermarks();
        }

        private void FittingDataChanged(object sender, FittingDataChangedEventArgs e)
        {
            // Only model changes trigger a refresh, and none while the FBC initialization manager
            // reports TalnoMexInProgress.
            if (e.ModelChanged && !FittingInstrument.FittingDataManager.FBCInitializationManager.TalnoMexInProgress)
            { 
                RefreshWatermarks();
            }
        }

        public void RefreshWatermarks()
        {
            var strings = new List<string>();
            AddStandardWatermark(strings);
            AddMaxStableGainWatermark(strings);
            Strings = strings.ToArray();
            // A null property name notifies every property, which is how Strings, whose setter
            // does not notify, reaches the view.
            OnPropertyChanged(null);
        }

        private void AddStandardWatermark(List<string> strings)
        {
            // For a live or cloud source a message is added only when the live instrument cannot
            // be reached. Any other source always gets one of two messages, depending on whether
            // this side was originally live.
            if (FittingInstrument.Source.IsLiveOrCloud())
            {
                if (!FittingInstrument.CanCommunicateWithLiveInstrument)
                {
                    strings.Add(UITranslator.GetString(ProFitStringKeys.CommonConnectToAidToProceedMessage));
                }
            }
            else
            {
                if (WasSideOriginallyLiveProvider.WasSideOriginallyLive(Side))
                {
                    strings.Add(UITranslator.GetString(ProFitStringKeys.CommonThisAidWasOriginallyLiveMessage));
                }
                else
                {
                    strings.Add(UITranslator.GetString(ProFitStringKeys.FittingDemoGraphicalDisplaysWatermarkMessage));
                }
            }
        }

        private void AddMaxStableGainWatermark(List<string> strings)
        {
            var dataProvider = FittingInstrument.MaxStableGainDataProvider;
            // The "unavailable" message appears when spectra are missing, for a phone-related
            // preset with no microphone, or when tinnitus is enabled with the microphone off.
            if (!dataProvider.AreMaxStableGainSpectrumsAvailable || dataProvider.IsPhoneRelatedPresetWithNoMic || dataProvider.IsTinnitusEnabledAndMicrophoneOff)
            {
                strings.Add(UITranslator.GetString(ProFitStringKeys.CommonFunctionUnavailable));
            }
        }
    }
}
