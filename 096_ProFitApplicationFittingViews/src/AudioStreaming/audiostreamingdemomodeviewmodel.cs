/*
 * Backs the streaming demo bar. It exposes the demo manager's state as bindable properties and
 * drives two async commands: one starts or stops demo mode, the other mutes or unmutes the demo
 * stream. The owning page calls SetActive to subscribe to the manager's StatusChanged event and
 * SetInactive to detach. In between, every status change re-raises all state properties and
 * re-evaluates both commands. Entering demo mode blocks UI navigation through the manager. Each
 * exit path here asks the manager to unblock it: a failed enter, a leave, or a status report with
 * demo mode off.
 */
using System;
using System.Diagnostics;
using System.Threading.Tasks;
using System.Windows.Input;
using ProFit.Application.FittingLogicCore.Managers;
using Zenrovio.Shared.Controls.WPF;
using Zenrovio.Shared.Framework.MVVM;
using ProFit.Controls.General.WPF;
using System.Text;
using ProFit.Framework.Components;
using ProFitStringEnums;

namespace ProFit.Application.FittingViews.AudioStreaming
{
    public class AudioStreamingDemoModeViewModel : BaseNotifyPropertyChanged
    {
        private readonly INavigationServices _navigationServices;
        private readonly AudioStreamingDemoManager _audioStreamingDemoManager;
        private readonly IBasicLog _log = BasicLogManager.GetLogger(typeof (AudioStreamingDemoModeViewModel));

        public AudioStreamingDemoModeViewModel(INavigationServices navigationServices, AudioStreamingDemoManager audioStreamingDemoManager)
        {
            _navigationServices = navigationServices;
            _audioStreamingDemoManager = audioStreamingDemoManager;

            // The accessories command is the navigation service's own command, exposed unchanged.
            NavigateToAccessoriesCommand = navigationServices.NavigateToWirelessConfigurationAccessories;

            // Both can-execute checks read the manager live. Bindings only see new values when
            // OnAudioStreamingDemoManagerStateChanged fires CanExecuteChanged.
            ToggleDemoModeCommand = new AsyncDelegateCommand(ToggleDemoModeAsync, CanExecuteToggleDemoMode);
            MuteStreamCommand = new AsyncDelegateCommand(MuteStreamAsync, CanMuteStream);

        }

        /// <summary>
        /// Subscribes and then refreshes at once, so bindings pick up any state the manager reached
        /// while this view was inactive. Calling this twice without SetInactive in between would
        /// attach the handler twice.
        /// </summary>
        public void SetActive()
        {
            _audioStreamingDemoManager.StatusChanged += AudioStreamingDemoManagerOnStatusChanged;
            OnAudioStreamingDemoManagerStateChanged();
        }

        private void AudioStreamingDemoManagerOnStatusChanged(object sender, AudioStreamingStatus e)
        {
            _log.Debug($"Streaming demo state changed: {e}");
            OnAudioStreamingDemoManagerStateChanged();

            if (!e.InDemoMode)
            {
                // if we left demo mode for whatever reason, we want to unblock navigation.
                _audioStreamingDemoManager.UnblockNavigation("Demo mode ended. Unblocking UI navigation.");
            }
        }

        /// <summary>
        /// The bound properties read the manager directly and have no backing fields, so each one
        /// must be announced by name. The mute command depends on IsDemoModeStarted and
        /// IsStreaming, so its CanExecute is refreshed as well.
        /// </summary>
        private void OnAudioStreamingDemoManagerStateChanged()
        {
            this.OnPropertyChanged(nameof(IsDemoModeStarted));
            this.OnPropertyChanged(nameof(IsStreaming));
            this.OnPropertyChanged(nameof(IsStreamMuted));
            this.OnPropertyChanged(nameof(DemoButtonText));
            this.OnPropertyChanged(nameof(NowStreamingText));
            this.MuteStreamCommand.FireCanExecuteChanged();
            this.ToggleDemoModeCommand.FireCanExecuteChanged();
        }

        /// <summary>
        /// The manager is told to go inactive before the handler is detached. Any StatusChanged it
        /// raises while doing so still reaches this view model.
        /// </summary>
        public void SetInactive()
        {
            _audioStreamingDemoManager.SetInactive();
            _audioStreamingDemoManager.StatusChanged -= AudioStreamingDemoManagerOnStatusChanged;
        }

        public bool IsDemoModeStarted => _audioStreamingDemoManager.IsInDemoMode;

        public AsyncDelegateCommand ToggleDemoModeCommand { get; }

        private async Task ToggleDemoModeAsync(object args)
        {
            if (!_audioStreamingDemoManager.SupportsDemoMode)
            {
                // Command shouldn't be available in the first place if we don't support demo mode but whatever.
                return;
            }


            // The busy cursor is held across the whole awaited operation. Because of
            // ConfigureAwait(false), the code after each await, including the catch and finally
            // blocks, may run on a thread-pool thread.
            using (ApplicationCursorManager.SetDisposableCursor(CursorType.Busy))
            {
                if (_audioStreamingDemoManager.IsInDemoMode)
                {
                    try
                    {
                        await _audioStreamingDemoManager.LeaveDemoModeAsync()
                            .ConfigureAwait(false);
                    }
                    catch (Exception ex)
                    {
                        // The failure is logged and swallowed, so the command completes normally.
                        _log.Info("Error leaving streaming demo mode", ex);
                    }
                    finally
                    {
                        // we want to leave navigation unblocked, regardless.
                        _audioStreamingDemoManager.UnblockNavigation("Left demo mode. Unblocking from finally");
                    }
                }
                else
                {
                    try
                    {
                        _log.Debug("Entering demo mode. Start blocking UI navigation.");
                        // Navigation is blocked before EnterDemoModeAsync starts. The block uses a
                        // factory that acquires a UI-blocking context in the RemoteTeleFitting
                        // category.
                        _audioStreamingDemoManager.BlockNavigation(() => _navigationServices.AcquireUIBlockingContext(UIActionCategory.RemoteTeleFitting, null));
                        await _audioStreamingDemoManager.EnterDemoModeAsync().ConfigureAwait(false);
                    }
                    catch (Exception ex)
                    {
                        _log.Info("Error entering streaming demo mode", ex);

                        //we want to unblock navigation if demo mode didn't start successfully.
                        _audioStreamingDemoManager.UnblockNavigation("Left demo mode. Unblocking from exception handler");
                    }
                }
            }
        }

        private bool CanExecuteToggleDemoMode(object args)
        {
            return _audioStreamingDemoManager.SupportsDemoMode;
        }

        public string DemoButtonText => IsDemoModeStarted ? UITranslator.GetString(ProFitStringKeys.VM_AS_STOP_DEMO) : UITranslator.GetString(ProFitStringKeys.VM_AS_START_DEMO);

        public ICommand DemoModeInformationCommand { get; }

        public bool IsStreaming => _audioStreamingDemoManager.IsStreaming;

        public string NowStreamingText
        {
            get
            {
                // Binaural devices report each side separately. Both sides streaming gives the
                // both-sides text. Any case where the left side is not streaming gives the
                // right-side text. Left alone gives the left-side text. Any other supported side
                // gives the plain text.
                if (_audioStreamingDemoManager.SupportedSide == FittingSide.Binaural)
                {
                    bool isLeft = _audioStreamingDemoManager.IsStreamingLeft;
                    bool isRight = _audioStreamingDemoManager.IsStreamingRight;

                    if (isLeft && isRight)
                    {
                        return UITranslator.GetString(ProFitStringKeys.VM_AS_NOW_STREAMING_BOTH_SIDES);
                    }
                    if (!isLeft)
                    {
                        return UITranslator.GetString(ProFitStringKeys.VM_AS_NOW_STREAMING_RIGHT_SIDE);
                    }
                    
                    return UITranslator.GetString(ProFitStringKeys.VM_AS_NOW_STREAMING_LEFT_SIDE);
                }

                return UITranslator.GetString(ProFitStringKeys.VM_AS_NOW_STREAMING);
            }
        }

        public bool IsStreamMuted => _audioStreamingDemoManager.IsMuted;

        public AsyncDelegateCommand MuteStreamCommand { get; }


        /// <summary>
        /// Toggles on the current mute state: if muted, UnmuteStreamAsync is awaited; otherwise
        /// MuteStream is awaited. CanMuteStream enables this only while demo mode is on and
        /// streaming.
        /// </summary>
        private async Task MuteStreamAsync(object args)
        {
            if (!_audioStreamingDemoManager.SupportsDemoMode)
                return; // shouldn't be here if we're not supposed to.

            if (_audioStreamingDemoManager.IsMuted)
            {
                _log.Info("Unmuting streaming demo");
                await _audioStreamingDemoManager.UnmuteStreamAsync().ConfigureAwait(false);
            }
            else
            {
                _log.Info("Muting streaming demo to talk to patient");
                await _audioStreamingDemoManager.MuteStream().ConfigureAwait(false);
            }
        }

        private bool CanMuteStream(object args)
        {
            return IsDemoModeStarted && IsStreaming;
        }

        public string DemoModeInfoTip
        {
            get
            {
                // The third line uses Append, so the tooltip ends without a trailing line break.
                StringBuilder retval = new StringBuilder();
                retval.AppendLine(UITranslator.GetString(ProFitStringKeys.VM_AS_DEMOMODE_TOOLTIP_LINE1));
                retval.AppendLine(UITranslator.GetString(ProFitStringKeys.VM_AS_DEMOMODE_TOOLTIP_LINE2));
                retval.Append(UITranslator.GetString(ProFitStringKeys.VM_AS_DEMOMODE_TOOLTIP_LINE3));

                return retval.ToString();
            }
        }

        public ICommand NavigateToAccessoriesCommand { get; }
    }
}
