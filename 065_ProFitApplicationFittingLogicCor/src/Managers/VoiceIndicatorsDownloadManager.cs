/*
 * Follows, per side, the download of voice indicator language files to the hearing instruments and
 * reports progress through events queued on the begin-invoker. A language change on a side's
 * indicators feature moves that side to Pending and raises VoiceLanguageChangeRequested; the
 * feature's download started and completed events move it to InProgress and then Succeeded or
 * Failed, and a connection status change while Pending counts as a failure. When every requested
 * side has finished, DownloadComplete is raised, an error message is shown for a failed side and
 * all states return to NotRequested. In swap fit the feature events are not subscribed.
 */
namespace ProFit.Application.FittingLogicCore.Managers
{
    using System;
    using System.Linq;
    using System.Threading.Tasks;

    using PRINOZO.Common.ComponentFramework;
    using PRINOZO.Common.ComponentFramework.Data;
    using PRINOZO.Fitting.Services.SpeechLanguageLoading;
    using PRINOZO.VirtualFitting.Features.Framework.Adjustments;
    using PRINOZO.VirtualFitting.Features.Indicators;

    using ProFit.Framework.Communications;
    using ProFit.Framework.Communications.Interfaces;
    using ProFit.Framework.Components;

    public class VoiceIndicatorsDownloadManager : IDisposable
    {
        /// <summary>
        /// Every outgoing event and the error message are queued through it rather than raised
        /// directly from the handler.
        /// </summary>
        private readonly IBeginInvoke _beginInvoker;

        public event EventHandler<VoiceLanguageDownloadEventArgs> VoiceLanguageChangeRequested;

        public event EventHandler<LanguageDownloadCompleteEventArgs> DownloadComplete;

        /// <summary>
        /// Both sides start at NotRequested and return there through Reset once a round of
        /// downloads completes.
        /// </summary>
        private Pair<DownloadState> _downloadState = new Pair<DownloadState>(DownloadState.NotRequested, DownloadState.NotRequested);

        private readonly Pair<IFittingInstrument> _instruments = new Pair<IFittingInstrument>();

        private readonly Pair<IIndicatorsFeature> _features = new Pair<IIndicatorsFeature>();

        internal VoiceIndicatorsDownloadManager(IBeginInvoke beginInvoker)
        {
            _beginInvoker = beginInvoker;
        }

        public void Dispose()
        {
            _features.ForEach(UnsubscribeFromFeature);

            _instruments.ForEach((fi) =>
            {
                fi.InstrumentConnectionStatusChanged -= Fi_InstrumentConnectionStatusChanged;
            });
        }

        internal void BindToInstrument(IFittingInstrument fi, bool isSwapFit)
        {
            _instruments[fi.Side] = fi;

            // Null when there is no virtual hearing aid or no indicators component; subscribing
            // then does nothing.
            _features[fi.Side] = fi.VirtualHearingAid?.GetComponent<IIndicatorsFeature>();

            // This should never subscribe for swap fit context.
            if (!isSwapFit)
            {
                SubscribeToFeature(_features[fi.Side], fi.Side.ToFittingSide());
            }

            // Attached even for swap fit, so a pending side can still be failed by a connection
            // status change.
            fi.InstrumentConnectionStatusChanged += Fi_InstrumentConnectionStatusChanged;
        }

        private void Fi_InstrumentConnectionStatusChanged(object sender, InstrumentConnectionStatusEventArgs e)
        {
            var fittingSide = (sender as FittingInstrument).Side.ToFittingSide();

            // Only a Pending side reacts: a status change before the download starts is treated as
            // a failed download.
            if (_downloadState[fittingSide] == DownloadState.Pending)
            {
                ProcessDownloadComplete(fittingSide, true);
            }
        }

        private void SubscribeToFeature(IIndicatorsFeature feature, FittingSide side)
        {
            if (feature != null)
            {
                feature.SpeechLanguageDownloadStarted += SpeechLanguageDownloadStarted;
                feature.SpeechLanguageDownloadComplete += SpeechLanguageDownloadComplete;
                feature.SpeechLanguageAdjustment.PositionChanged += SpeechLanguageAdjustmentOnPositionChanged;
            }
        }

        private void UnsubscribeFromFeature(IIndicatorsFeature feature)
        {
            if (feature != null)
            {
                feature.SpeechLanguageDownloadStarted -= SpeechLanguageDownloadStarted;
                feature.SpeechLanguageDownloadComplete -= SpeechLanguageDownloadComplete;
                feature.SpeechLanguageAdjustment.PositionChanged -= SpeechLanguageAdjustmentOnPositionChanged;
            }
        }

        private void SpeechLanguageAdjustmentOnPositionChanged(object sender, PositionChangedEventArgs<IndicatorSpeechLanguage> e)
        {
            // Choosing no language requests no download.
            if (e.NewPosition == IndicatorSpeechLanguage.None)
            {
                return;
            }

            var fittingSide = _features.GetTrueSide(x => x.SpeechLanguageAdjustment == sender);

            // Spec states that if we cannot communicate with a device due to a connection error or if there is an issue with the SDK
            // we should not raise the VoiceLanguageChangeRequested event because we won't be able to download the files.
            if (_instruments[fittingSide].CanCommunicateWithLiveInstrument && _downloadState[fittingSide] == DownloadState.NotRequested)
            {
                // Only a NotRequested side moves to Pending, so further changes during a round
                // raise no second request.
                _downloadState[fittingSide] = DownloadState.Pending;
                OnVoiceLanguageChangeRequested(fittingSide);
            }
        }

        private void SpeechLanguageDownloadStarted(object sender, EventArgs e)
        {
            var fittingSide = _features.GetTrueSide(x => x == sender);

            // Will get a download started notification when entering or exiting swapFit
            // with voice indicators enabled.
            if (_downloadState[fittingSide] == DownloadState.NotRequested)
            {
                OnVoiceLanguageChangeRequested(fittingSide);
            }

            _downloadState[fittingSide] = DownloadState.InProgress;
        }

        public void SpeechLanguageDownloadComplete(object sender, LanguageDownloadCompleteEventArgs args)
        {
            var fittingSide = _features.GetTrueSide(x => x == sender);
            ProcessDownloadComplete(fittingSide, args.DownloadSucceeded);
        }

        private void ProcessDownloadComplete(FittingSide side, bool succeeded)
        {
            // A failure cancels the other side only if it is still Pending; an InProgress side is
            // left to finish.
            _downloadState[side] = succeeded ? DownloadState.Succeeded : DownloadState.Failed;

            if (!succeeded)
            {
                FittingSide otherSide = side.OtherSide();
                if (_downloadState[otherSide] == DownloadState.Pending)
                {
                    _downloadState[otherSide] = DownloadState.Canceled;
                }
            }

            // It is not possible for both states to be in progress. One side should always switch to pending before an in progress state when downloading
            // is requested when syncing languages. Another path is if one side is pending and the user wants to change the language on the other side, when the
            // download starts it will set itself to 'in progress' because no request should be sent to pi.
            var notStarted = _downloadState.Where(x => x != DownloadState.NotRequested);

            // When all are either complete, failed or canceled.
            if (notStarted.All(x => IsCompleted(x)))
            {
                // Success only when no requested side Failed; Canceled sides do not count as
                // failures.
                OnDownloadCompleted(notStarted.All(x => x != DownloadState.Failed));

                var failed = _downloadState.GetTrueSide(x => x == DownloadState.Failed);

                if (failed != FittingSide.Undefined)
                {
                    // When both sides failed, one message is shown, for the left instrument.
                    var singleSide = failed == FittingSide.Binaural ? FittingSide.Left : failed;

                    _beginInvoker.BeginInvoke(() =>
                    {
                        CommonFittingDataFunctions.ShowVoiceIndicatorDownloadErrorMessage(_instruments[singleSide].VirtualHearingAid);
                    });
                }

                // Reset after reporting, so the next language change starts a new round.
                Reset();
            }
        }

        private void Reset()
        {
            _downloadState.SetValues(DownloadState.NotRequested, DownloadState.NotRequested);
        }

        public async Task StartRecoveryWriteOfVoiceIndicatorsToDevice(FittingSide side)
        {
            var hearingAidController = _instruments[side].MarketedHearingAidController.HearingAidController;
            var language = hearingAidController.GetComponent<IIndicatorsFeature>().SpeechLanguageAdjustment.Position;

            // Sides are marked Pending before the write, so the download started event for them
            // raises no change request.
            _downloadState.Left = side.IsSideIncluded(FittingSide.Left) ? DownloadState.Pending : DownloadState.NotRequested;
            _downloadState.Right = side.IsSideIncluded(FittingSide.Right) ? DownloadState.Pending : DownloadState.NotRequested;

            // With no language set nothing is written and the marked sides stay Pending until a
            // connection status change or a later completion.
            if (!language.Equals(IndicatorSpeechLanguage.None))
            {
                await hearingAidController.GetComponent<ISpeechLanguageLoadingService>().WriteVoiceIndicatorsPhrasesToDeviceAsync();
            }
        }

        private void OnDownloadCompleted(bool downloadSucceeded)
        {
            _beginInvoker.BeginInvoke(() =>
            {
                DownloadComplete?.Invoke(this, new LanguageDownloadCompleteEventArgs(downloadSucceeded));
            });
        }

        private void OnVoiceLanguageChangeRequested(FittingSide side)
        {
            // The position is read now, so the queued event carries the language at request time
            // even if it changes before dispatch.
            var newLanguage = _features[side].SpeechLanguageAdjustment.Position;

            _beginInvoker.BeginInvoke(() =>
            {
                VoiceLanguageChangeRequested?.Invoke(this, new VoiceLanguageDownloadEventArgs(side, newLanguage));
            });
        }

        /// <summary>
        /// NotRequested, Pending and InProgress are unfinished; the other three end a side's part
        /// in a round.
        /// </summary>
        private bool IsCompleted(DownloadState state)
        {
            return state == DownloadState.Succeeded || state == DownloadState.Failed || state == DownloadState.Canceled;
        }

        public class VoiceLanguageDownloadEventArgs : EventArgs
        {
            public FittingSide Side { get; }

            public IndicatorSpeechLanguage SelectedLanguage { get; }

            public VoiceLanguageDownloadEventArgs(FittingSide side, IndicatorSpeechLanguage selectedLanguage)
            {
                Side = side;
                SelectedLanguage = selectedLanguage;
            }
        }

        private enum DownloadState
        {
            NotRequested,
            Pending,
            InProgress,
            Succeeded,
            Failed,
            Canceled
        }
    }
}
