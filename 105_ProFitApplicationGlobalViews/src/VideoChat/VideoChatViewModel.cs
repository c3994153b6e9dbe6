/*
 * Runs the audiologist's side of an OpenTok video chat with one patient. It keeps camera,
 * microphone and output-device lists in step with the system, once at construction and then every
 * second on a dispatcher timer. It builds the audiologist's publisher from the selected devices
 * and subscribes to the patient's stream. Choosing a camera destroys and rebuilds the publisher,
 * while choosing a microphone or output device only calls the static AudioDevice setters. Device
 * choices and the blur choice are saved to hidden user preferences and reused as defaults. A
 * session is attached after construction, the publisher is published when it connects, and it must
 * be detached before another is attached.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using static System.FormattableString;
using System.Linq;
using System.Text;
using System.Timers;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;
using PRINOZO.Common.Extensions.System;
using ProFit.Framework.Preferences.UserPreferencesLogicCore;
using DialogResult = Shared.Framework.MVVM.DialogResult;
using MessageBoxButtons = Shared.Framework.MVVM.MessageBoxButtons;
using OpenTok;
using static OpenTok.AudioDevice;
using static OpenTok.VideoCapturer;
using ProFit.Controls.CustomMessageCore;
using ProFit.Framework.Components;
using ProFit.Framework.Preferences.UserPreferences;
using ProFit.RemoteProgramming;
using ProFit.RemoteProgramming.Enums;
using ProFit.RemoteProgramming.Interfaces;
using ProFitStringEnums;
using Zenrovio.Shared.Controls.WPF;
using Zenrovio.Shared.Framework.MVVM;
using Application = System.Windows.Application;
using H = PRINOZO.App.HearingAid;
using Publisher = OpenTok.Publisher;
using Session = OpenTok.Session;
using Subscriber = OpenTok.Subscriber;

namespace ProFit.Application.GlobalViews.VideoChat;

/// <summary>
/// Holds the publisher, the patient subscriber, the dispatcher context and the polling timer, so it
/// must be disposed to stop polling and release them.
/// </summary>
public class VideoChatViewModel : BaseNotifyPropertyChanged, IDisposable
{
    /// <summary>
    /// Maps a patient stream Id to its subscriber. The received-stream handler drops any earlier
    /// entry before adding, so this holds at most one entry.
    /// </summary>
    private readonly Dictionary<string, Subscriber> _subscriberByStreamId;
    private readonly ICloudRemoteSessionStatusProvider _remoteSessionStatusProvider;
    private readonly HiddenUserPreferencesFacade _hiddenUserPreferencesFacade;
    private readonly IVideoRenderer _audiologistVideoRenderer;
    private readonly IVideoRenderer _patientVideoRenderer;
    /// <summary>
    /// Null until AttachSession runs and again after DetachSession. Many handlers only run while it
    /// is set.
    /// </summary>
    private ICloudVonageSession _videoSession;
    /// <summary>
    /// Rebuilt whenever the camera changes and set to null by DestroyAudiologistStreamPublisher.
    /// </summary>
    private Publisher? _audiologistStreamPublisher;
    /// <summary>
    /// Created in InitializeAudioVideoDevices, which the constructor calls, and stopped in Dispose.
    /// </summary>
    private DispatcherTimer? _audioVideoSourceTimer;
    private CameraViewModel? _selectedCamera;
    private MicrophoneViewModel? _selectedMicrophone;
    private OutputDeviceViewModel? _selectedOutputDevice;
    /// <summary>
    /// Wraps a WPF dispatcher and is passed to both the publisher and subscriber builders. It is
    /// disposed and nulled in Dispose.
    /// </summary>
    private Context? _context;
    /// <summary>
    /// Keeps the blur transformers handed to the publisher so they can be disposed when blur is
    /// turned off or the publisher is rebuilt.
    /// </summary>
    private List<VideoTransformer>? _audiologistVideoTransformers;
    private bool _isAudiologistPublishingVideo;
    private bool _canPublishAudiologistVideo;
    private bool _isAudiologistPublishingAudio;
    private bool _canPublishAudiologistAudio;
    private bool _canOutputPatientAudio;
    private bool _isAudiologistVideoBackgroundBlurEnabled;
    private bool _isPatientConnected;
    private bool _isPatientPublishingVideo;
    private bool _isPatientPublishingAudio;
    private bool _isSettingsWindowShown;
    private bool _isDisposed;
    /// <summary>
    /// Set from the result of each publisher build, so it reflects only the most recent attempt.
    /// </summary>
    private bool _hasInitializationError;

    public VideoChatViewModel(VideoChatView videoChatView, ICloudRemoteSessionStatusProvider remoteSessionStatusProvider, Func<bool> getIsEndActiveSessionBlocked)
    {
        // The view is only read here for its two renderers and its dispatcher. It is not stored.
        videoChatView.ThrowIfNull(nameof(videoChatView));
        _remoteSessionStatusProvider = remoteSessionStatusProvider.ThrowIfNull(nameof(remoteSessionStatusProvider));

        // The publisher renders the local preview into this renderer, and patient subscribers
        // render into the next one.
        _audiologistVideoRenderer = videoChatView.audiologistVideo.ThrowIfNull(nameof(videoChatView.audiologistVideo));
        _patientVideoRenderer = videoChatView.patientVideo.ThrowIfNull(nameof(videoChatView.patientVideo));

        _hiddenUserPreferencesFacade = new HiddenUserPreferencesFacade();
        _subscriberByStreamId = new Dictionary<string, Subscriber>();
        // One context is shared by every publisher and subscriber built during this instance's
        // lifetime.
        _context = new Context(new WPFDispatcher());

        // Both commands are bound to the view's dispatcher and only raise events. The owner
        // decides what calling or ending actually does.
        CallNowCommand = new DelegateCommand(videoChatView.Dispatcher, _ =>
        {
            CallNowCommandExecuted?.Invoke(this, EventArgs.Empty);
        });

        // End is allowed only once the session is past Inactive and Initiated and the caller's
        // callback does not block it. RemoteSessionStatus changes re-query this check through
        // FireCanExecuteChanged, but changes in the callback's answer alone do not.
        EndSessionCommand = new DelegateCommand(
            videoChatView.Dispatcher,
            _ =>
            {
                EndSessionCommandExecuted?.Invoke(this, EventArgs.Empty);
            },
            _ => RemoteSessionStatus is not (CloudRemoteSessionStatus.Inactive or CloudRemoteSessionStatus.Initiated) && !getIsEndActiveSessionBlocked.Invoke());

        // Runs before any publisher exists, so ApplyBackgroundBlurSetting returns early here. The
        // saved value takes effect when the publisher is built in InitializeAudioVideoDevices. If
        // the saved value is true, the setter writes it back and commits.
        IsAudiologistVideoBackgroundBlurEnabled = _hiddenUserPreferencesFacade.SRPVideoBackgroundBlur;

        // Removed again in Dispose. Without that removal the provider would keep this instance
        // alive.
        _remoteSessionStatusProvider.PropertyChanged += RemoteSessionManagerPropertyChangedEventHandler;

        // Device setup runs last because it reads the blur setting and the preferences facade
        // assigned above.
        InitializeAudioVideoDevices();
    }

    /// <summary>
    /// True when the last attempt to build the publisher threw. A view can bind to it to show a
    /// failed setup.
    /// </summary>
    public bool HasInitializationError
    { 
        get => _hasInitializationError;
        private set => this.SetProperty(ref _hasInitializationError, value);
    }

    public void Dispose()
    {
        Dispose(true);
        GC.SuppressFinalize(this);
    }

    /// <summary>
    /// Runs only once; later calls return at the _isDisposed check. With disposing false, only the
    /// flag is set and the log line is written.
    /// </summary>
    protected virtual void Dispose(bool disposing)
    {
        if (_isDisposed)
        {
            return;
        }

        if (disposing)
        {
            _remoteSessionStatusProvider.PropertyChanged -= RemoteSessionManagerPropertyChangedEventHandler;

            // DetachSession throws when no session is attached, so it is only called when one is.
            if (_videoSession is not null)
            {
                DetachSession();
            }

            // Runs after detaching, so _videoSession is null by now and the publisher is disposed
            // without being unpublished again.
            DestroyAudiologistStreamPublisher();

            // Stopping the timer and removing its handler ends the one-second device polling.
            _audioVideoSourceTimer.Stop();
            _audioVideoSourceTimer.Tick -= AudioVideoSourceTimerTickEventHandler;

            // The context goes last, after the publisher that was built on it has been destroyed.
            _context?.Dispose();
            _context = null;
        }

        _isDisposed = true;

        RemoteProgrammingHelper.LogInfo("The video chat is disposed.");
    }

    public event EventHandler CallNowCommandExecuted;

    public event EventHandler EndSessionCommandExecuted;

    /// <summary>
    /// The toggle for the audiologist's outgoing video. It mirrors into the publisher when one
    /// exists and refreshes the tooltip.
    /// </summary>
    public bool IsAudiologistPublishingVideo
    {
        get { return _isAudiologistPublishingVideo; }
        set
        {
            // PublishVideo is touched only on an actual change. Blur is reapplied on every
            // assignment, even an unchanged one, which rebuilds the transformers.
            if (SetProperty(ref _isAudiologistPublishingVideo, value))
            {
                if (_audiologistStreamPublisher is not null)
                {
                    _audiologistStreamPublisher.PublishVideo = value;
                }

                OnPropertyChanged(nameof(AudiologistVideoTooltip));
            }

            ApplyBackgroundBlurSetting();
        }
    }

    public bool IsAudiologistVideoBackgroundBlurEnabled
    {
        get { return _isAudiologistVideoBackgroundBlurEnabled; }
        set
        {
            // Persists and commits the choice immediately, then rebuilds or removes the
            // transformers on the current publisher.
            if (SetProperty(ref _isAudiologistVideoBackgroundBlurEnabled, value))
            {
                _hiddenUserPreferencesFacade.SRPVideoBackgroundBlur = value;
                UserPreferencesManagerProxy.Manager.CommitPendingUpdates(true);
                ApplyBackgroundBlurSetting();
            }
        }
    }

    /// <summary>
    /// Always clears the current transformers first, so turning blur off, or calling this with no
    /// publisher, leaves none attached.
    /// </summary>
    private void ApplyBackgroundBlurSetting()
    {
        DisposeAudiologistVideoTransformers();

        if (!IsAudiologistVideoBackgroundBlurEnabled || _audiologistStreamPublisher is null)
        {
            return;
        }

        // If creating or assigning the transformers throws, the error is logged and any partial
        // transformers are disposed, leaving video without blur.
        try
        {
            _audiologistVideoTransformers = CreateBackgroundBlurTransformers();
            _audiologistStreamPublisher.VideoTransformers = _audiologistVideoTransformers;
        }
        catch (Exception exception)
        {
            RemoteProgrammingHelper.LogError("Failed to apply background blur.", exception);
            DisposeAudiologistVideoTransformers();
        }
    }

    /// <summary>
    /// Returns a new list on each call, so each publisher gets its own transformer instances to own
    /// and dispose.
    /// </summary>
    private static List<VideoTransformer> CreateBackgroundBlurTransformers()
    {
        return new List<VideoTransformer>
        {
            new VideoTransformer("BackgroundBlur", "{\"radius\":\"High\"}")
        };
    }

    public bool CanPublishAudiologistVideo
    {
        get { return _canPublishAudiologistVideo; }
        private set { SetProperty(ref _canPublishAudiologistVideo, value); }
    }

    /// <summary>
    /// "Not available" wins over the on/off state. With zero cameras, the tooltip reports the
    /// missing device even if the flag is true.
    /// </summary>
    public string AudiologistVideoTooltip
    {
        get
        {
            if (AvailableCameras.Any() == false)
            {
                return UITranslator.GetString(ProFitStringKeys.VideoChatView_VideoOffDeviceNotAvailable);
            }
            else if (IsAudiologistPublishingVideo)
            {
                return UITranslator.GetString(ProFitStringKeys.VideoChatView_TurnVideoOff);
            }
            else
            {
                return UITranslator.GetString(ProFitStringKeys.VideoChatView_TurnVideoOn);
            }
        }
    }

    /// <summary>
    /// Same pattern as the video toggle, but with no blur step. The publisher's PublishAudio
    /// follows the flag once a publisher exists.
    /// </summary>
    public bool IsAudiologistPublishingAudio
    {
        get { return _isAudiologistPublishingAudio; }
        set
        {
            if (SetProperty(ref _isAudiologistPublishingAudio, value))
            {
                if (_audiologistStreamPublisher is not null)
                {
                    _audiologistStreamPublisher.PublishAudio = value;
                }

                OnPropertyChanged(nameof(AudiologistAudioTooltip));
            }
        }
    }

    public bool CanPublishAudiologistAudio
    {
        get { return _canPublishAudiologistAudio; }
        private set { SetProperty(ref _canPublishAudiologistAudio, value); }
    }

    /// <summary>
    /// Chooses between the not-available, mute and unmute texts. An empty microphone list takes
    /// precedence over the mute state.
    /// </summary>
    public string AudiologistAudioTooltip
    {
        get
        {
            if (AvailableMicrophones.Any() == false)
            {
                return UITranslator.GetString(ProFitStringKeys.VideoChatView_MuteButtonMicNotAvailable);
            }
            else if (IsAudiologistPublishingAudio)
            {
                return UITranslator.GetString(ProFitStringKeys.VideoChatView_Mute);
            }
            else
            {
                return UITranslator.GetString(ProFitStringKeys.VideoChatView_Unmute);
            }
        }
    }

    /// <summary>
    /// True when at least one output device is listed. It is cleared again if the output selection
    /// turns out to be null.
    /// </summary>
    public bool CanOutputPatientAudio
    {
        get { return _canOutputPatientAudio; }
        private set { SetProperty(ref _canOutputPatientAudio, value); }
    }

    public bool IsPatientConnected
    {
        get { return _isPatientConnected; }
        private set { SetProperty(ref _isPatientConnected, value); }
    }

    public bool IsPatientPublishingVideo
    {
        get { return _isPatientPublishingVideo; }
        private set { SetProperty(ref _isPatientPublishingVideo, value); }
    }

    public bool IsPatientPublishingAudio
    {
        get { return _isPatientPublishingAudio; }
        private set { SetProperty(ref _isPatientPublishingAudio, value); }
    }

    /// <summary>
    /// Plain view state with no side effects here.
    /// </summary>
    public bool IsSettingsWindowShown
    {
        get => _isSettingsWindowShown;
        set => SetProperty(ref _isSettingsWindowShown, value);
    }

    /// <summary>
    /// Filled and pruned in place by the refresh method, so bound lists update without being
    /// replaced.
    /// </summary>
    public ObservableCollection<CameraViewModel> AvailableCameras { get; private set; }

    /// <summary>
    /// A real change saves the device's SystemId as the default and rebuilds the publisher with the
    /// new capturer. Assigning null skips the save but still rebuilds, yielding a publisher without
    /// video.
    /// </summary>
    public CameraViewModel? SelectedCamera
    {
        get => _selectedCamera;
        set
        {
            if (SetProperty(ref _selectedCamera, value))
            {
                // The camera is only handed to the publisher through its builder here, so a camera
                // change rebuilds the whole publisher.
                if (_selectedCamera is not null)
                {
                    _hiddenUserPreferencesFacade.DefaultVideoSource = _selectedCamera.SystemId;
                    UserPreferencesManagerProxy.Manager.CommitPendingUpdates(true);
                }

                UpdateAudiologistPublisherUsingCurrentlySelectedSources();
            }
        }
    }

    public ObservableCollection<MicrophoneViewModel> AvailableMicrophones { get; private set; }

    /// <summary>
    /// Saves the new default and then switches the OpenTok input device. The publisher is not
    /// rebuilt, so its audio track stays as built.
    /// </summary>
    public MicrophoneViewModel? SelectedMicrophone
    {
        get => _selectedMicrophone;
        set
        {
            if (SetProperty(ref _selectedMicrophone, value))
            {
                if (_selectedMicrophone is not null)
                {
                    _hiddenUserPreferencesFacade.DefaultAudioSource = _selectedMicrophone.SystemId;
                    UserPreferencesManagerProxy.Manager.CommitPendingUpdates(true);
                }

                // A null selection turns audio publishing off and sets CanPublishAudiologistAudio
                // to false, without touching the publisher's tracks.
                UpdateAudioInputToCurrentlySelectedMicrophone();
            }
        }
    }

    public ObservableCollection<OutputDeviceViewModel> AvailableOutputDevices { get; private set; }

    /// <summary>
    /// Saves the new default and switches the OpenTok output device. A null selection only clears
    /// CanOutputPatientAudio.
    /// </summary>
    public OutputDeviceViewModel? SelectedOutputDevice
    {
        get => _selectedOutputDevice;
        set
        {
            if (SetProperty(ref _selectedOutputDevice, value))
            {
                if (_selectedOutputDevice is not null)
                {
                    _hiddenUserPreferencesFacade.DefaultAudioOutputDevice = _selectedOutputDevice.SystemId;
                    UserPreferencesManagerProxy.Manager.CommitPendingUpdates(true);
                }

                UpdateAudioOutputToCurrentlySelectedOutputDevice();
            }
        }
    }

    /// <summary>
    /// Reads straight through to the provider. The change notification is raised from the
    /// provider's PropertyChanged handler at the end of this class.
    /// </summary>
    public CloudRemoteSessionStatus RemoteSessionStatus => _remoteSessionStatusProvider.RemoteSessionStatus;

    public ICommand CallNowCommand { get; }

    public DelegateCommand EndSessionCommand { get; }

    #region Audio and video device setup/update

    /// <summary>
    /// Selecting the first camera fires the SelectedCamera setter, which builds the publisher with
    /// HasAudioTrack taken from SelectedMicrophone. That value must already be set at that point.
    /// </summary>
    private void InitializeAudioVideoDevices()
    {
        // Microphone selection needs to occur prior to camera selection because the camera is dependent on the microphone
        RefreshAvailableMicrophonesAndSelectIfNecessary();
        RefreshAvailableCamerasAndSelectIfNecessary();

        // With no camera, the SelectedCamera setter never ran and no publisher exists yet. An
        // audio-only publisher is built here instead.
        if (CanPublishAudiologistVideo is false)
        {
            HasInitializationError = !BuildAudiologistStreamPublisherFromCurrentlySelectedSources();
        }

        RefreshAvailableOutputDevicesAndSelectIfNecessary();

        // The timer is created on the constructing thread, so its ticks, and the collection
        // changes they make, run on that dispatcher.
        _audioVideoSourceTimer = new DispatcherTimer { Interval = TimeSpan.FromSeconds(1) };
        _audioVideoSourceTimer.Tick += AudioVideoSourceTimerTickEventHandler;
        _audioVideoSourceTimer.Start();
    }

    /// <summary>
    /// Each tick runs the same order as the first setup, so a newly plugged-in microphone is
    /// selected before a newly plugged-in camera.
    /// </summary>
    private void AudioVideoSourceTimerTickEventHandler(object sender, EventArgs eventArgs)
    {
        RefreshAvailableMicrophonesAndSelectIfNecessary();
        RefreshAvailableCamerasAndSelectIfNecessary();
        RefreshAvailableOutputDevicesAndSelectIfNecessary();
    }

    /// <summary>
    /// Diffs the system's video devices against the list by Id. For example, a list of {A, B} with
    /// detected {B, C} removes A and adds C. A selection is only defaulted when none exists, and
    /// removing a device from the list does not clear the selection.
    /// </summary>
    private void RefreshAvailableCamerasAndSelectIfNecessary()
    {
        AvailableCameras ??= new ObservableCollection<CameraViewModel>();

        // Remove cameras that are no longer available
        var detectedDevices = new List<VideoDevice>();
        // If enumeration throws, the detected list stays empty. All listed cameras are then
        // removed and CanPublishAudiologistVideo becomes false until a later tick succeeds.
        try
        {
            detectedDevices.AddRange(VideoCapturer.EnumerateDevices());
        }
        catch (Exception e)
        {
            RemoteProgrammingHelper.LogError("Exception enumerating video devices.", e);
        }

        var existingDevicesToRemove = AvailableCameras
            .Where(existingDevice => detectedDevices.All(detectedDevice => detectedDevice.Id != existingDevice.SystemId))
            .ToList();

        foreach (var existingDevice in existingDevicesToRemove)
        {
            AvailableCameras.Remove(existingDevice);
        }

        // Add new available cameras
        var detectedDevicesToAdd = detectedDevices
            .Where(detectedDevice => AvailableCameras.All(existingDevice => existingDevice.SystemId != detectedDevice.Id))
            .ToList();

        foreach (var detectedDevice in detectedDevicesToAdd)
        {
            // Add the available device
            AvailableCameras.Add(new CameraViewModel(detectedDevice));
        }

        // Recomputed every tick, so video becomes available again as soon as a camera reappears.
        CanPublishAudiologistVideo = AvailableCameras.Any();

        // Default the selected camera, if necessary
        if (SelectedCamera is null && CanPublishAudiologistVideo)
        {
            // Prefers the saved default, else the first listed camera. The setter then saves the
            // chosen Id, so if the saved camera is absent, the first camera becomes the new
            // default.
            SelectedCamera = AvailableCameras.FirstOrDefault(x => x.SystemId == _hiddenUserPreferencesFacade.DefaultVideoSource) ?? AvailableCameras[0];
        }

        // Raised every tick because the tooltip depends on whether the camera list is empty.
        OnPropertyChanged(nameof(AudiologistVideoTooltip));
    }

    /// <summary>
    /// Same diff-by-Id refresh as for cameras, applied to input audio devices. A failed enumeration
    /// empties the list and disables audio publishing.
    /// </summary>
    private void RefreshAvailableMicrophonesAndSelectIfNecessary()
    {
        AvailableMicrophones ??= new ObservableCollection<MicrophoneViewModel>();

        // Remove microphones that are no longer available
        var detectedDevices = new List<InputAudioDevice>();
        try
        {
            detectedDevices.AddRange(AudioDevice.EnumerateInputAudioDevices());
        }
        catch (Exception e)
        {
            RemoteProgrammingHelper.LogError("Exception enumerating input audio devices.", e);
        }

        var existingDevicesToRemove = AvailableMicrophones
            .Where(existingDevice => detectedDevices.All(detectedDevice => detectedDevice.Id != existingDevice.SystemId))
            .ToList();

        foreach (var existingDevice in existingDevicesToRemove)
        {
            AvailableMicrophones.Remove(existingDevice);
        }

        // Add new available microphones
        var detectedDevicesToAdd = detectedDevices
            .Where(detectedDevice => AvailableMicrophones.All(existingDevice => existingDevice.SystemId != detectedDevice.Id))
            .ToList();

        foreach (var detectedDevice in detectedDevicesToAdd)
        {
            // Add the available device
            AvailableMicrophones.Add(new MicrophoneViewModel(detectedDevice));
        }

        CanPublishAudiologistAudio = AvailableMicrophones.Any();

        // Default the selected microphone, if necessary
        if (SelectedMicrophone is null && CanPublishAudiologistAudio)
        {
            // Falls back to the first microphone when the saved one is missing, and the setter
            // then overwrites the saved default with it.
            SelectedMicrophone = AvailableMicrophones.FirstOrDefault(x => x.SystemId == _hiddenUserPreferencesFacade.DefaultAudioSource) ?? AvailableMicrophones[0];
        }

        OnPropertyChanged(nameof(AudiologistAudioTooltip));
    }

    /// <summary>
    /// Same diff-by-Id refresh for output devices. There is no tooltip to refresh here.
    /// </summary>
    private void RefreshAvailableOutputDevicesAndSelectIfNecessary()
    {
        AvailableOutputDevices ??= new ObservableCollection<OutputDeviceViewModel>();

        // Remove output devices that are no longer available
        var detectedDevices = new List<OutputAudioDevice>();
        try
        {
            detectedDevices.AddRange(AudioDevice.EnumerateOutputAudioDevices());
        }
        catch (Exception e)
        {
            RemoteProgrammingHelper.LogError("Exception enumerating output audio devices.", e);
        }

        var existingDevicesToRemove = AvailableOutputDevices
            .Where(existingDevice => detectedDevices.All(detectedDevice => detectedDevice.Id != existingDevice.SystemId))
            .ToList();

        foreach (var existingDevice in existingDevicesToRemove)
        {
            AvailableOutputDevices.Remove(existingDevice);
        }

        // Add new available output devices
        var detectedDevicesToAdd = detectedDevices
            .Where(detectedDevice => AvailableOutputDevices.All(existingDevice => existingDevice.SystemId != detectedDevice.Id))
            .ToList();

        foreach (var detectedDevice in detectedDevicesToAdd)
        {
            // Add the available device
            AvailableOutputDevices.Add(new OutputDeviceViewModel(detectedDevice));
        }

        CanOutputPatientAudio = AvailableOutputDevices.Any();

        // Default the selected output device, if necessary
        if (SelectedOutputDevice is null && CanOutputPatientAudio)
        {
            // Picks the saved output device or the first one. The setter then calls
            // AudioDevice.SetOutputAudioDevice.
            SelectedOutputDevice = AvailableOutputDevices.FirstOrDefault(x => x.SystemId == _hiddenUserPreferencesFacade.DefaultAudioOutputDevice) ?? AvailableOutputDevices[0];
        }
    }

    /// <summary>
    /// Tear down, rebuild and republish. The old publisher is unpublished and disposed before the
    /// new one is built, so at most one exists at a time.
    /// </summary>
    private void UpdateAudiologistPublisherUsingCurrentlySelectedSources()
    {
        try
        {
            DestroyAudiologistStreamPublisher();

            // A failed build leaves the publisher null, so the null check below skips publishing.
            // Blur then finds no publisher and does nothing.
            HasInitializationError = !BuildAudiologistStreamPublisherFromCurrentlySelectedSources();

            if (_audiologistStreamPublisher is not null)
            {
                RemoteProgrammingHelper.LogInfo("The audiologist stream publisher is created.");

                // Publishes right away only while a session is attached. Otherwise the Connected
                // handler publishes later.
                _videoSession?.Publish(_audiologistStreamPublisher);
            }

            // Applied after publishing, because each new publisher starts without transformers.
            ApplyBackgroundBlurSetting();
        }
        catch (Exception e)
        {
            RemoteProgrammingHelper.LogError("Exception updating the audiologist stream publisher.", e);
        }
    }

    /// <summary>
    /// Returns true when a publisher exists afterwards. The camera is created first, and if that
    /// fails or no camera is selected, the publisher is built without a video track rather than
    /// failing.
    /// </summary>
    private bool BuildAudiologistStreamPublisherFromCurrentlySelectedSources()
    {
        var cameraSourceToUse = CreateAudiologistCameraFromCurrentlySelectedCamera();

        try
        {
            // The audio track depends only on a microphone being selected, not on
            // CanPublishAudiologistAudio.
            var hasAudioTrack = SelectedMicrophone is not null;
            var hasVideoTrack = cameraSourceToUse is not null;

            var publisherBuilder = new Publisher.Builder(_context)
            {
                HasAudioTrack = hasAudioTrack,
                HasVideoTrack = hasVideoTrack
            };

            // Renderer and capturer are only set with a video track. An audio-only publisher gets
            // no local preview.
            if (hasVideoTrack)
            {
                publisherBuilder.Renderer = _audiologistVideoRenderer;
                publisherBuilder.Capturer = cameraSourceToUse;
            }

            _audiologistStreamPublisher = publisherBuilder.Build();

            // These setters run after _audiologistStreamPublisher is assigned, so they also push
            // PublishAudio and PublishVideo into it. The video setter additionally reapplies blur.
            IsAudiologistPublishingAudio = hasAudioTrack;
            IsAudiologistPublishingVideo = hasVideoTrack;

            // Re-selects the current input and output devices for the new publisher. A null
            // selection here turns the matching Can flag off.
            UpdateAudioInputToCurrentlySelectedMicrophone();
            UpdateAudioOutputToCurrentlySelectedOutputDevice();
        }
        catch (Exception exception)
        {
            RemoteProgrammingHelper.LogError("Error building the audiologist stream publisher.", exception);

            var message = new StringBuilder();

            message.AppendLine(UITranslator.GetString(ProFitStringKeys.VideoChat_VideoInitializationError_Step1));
            message.AppendLine(UITranslator.GetString(ProFitStringKeys.VideoChat_VideoInitializationError_Step2));
            message.AppendLine(UITranslator.GetString(ProFitStringKeys.VideoChat_VideoInitializationError_Step3));
            message.Append(UITranslator.GetString(ProFitStringKeys.VideoChat_VideoInitializationError_Step4));

            // The message box is shown on the application's dispatcher, so a build failure raised
            // from another thread can still show it.
            System.Windows.Application.Current.Dispatcher.Invoke(()=>SimpleCustomWpfMessageBox.Show(
                message.ToString(),
                UITranslator.GetString(ProFitStringKeys.VideoChat_VideoInitializationErrorTitle)));
        }

        // Publishing needs both a device and the toggle. For example, with no microphones
        // CanPublishAudiologistAudio is false, so PublishAudio is false even if the toggle were
        // on.
        if (_audiologistStreamPublisher is not null)
        {
            _audiologistStreamPublisher.PublishAudio = CanPublishAudiologistAudio && IsAudiologistPublishingAudio;
            _audiologistStreamPublisher.PublishVideo = CanPublishAudiologistVideo && IsAudiologistPublishingVideo;
            _audiologistStreamPublisher.Error += AudiologistVideoPublisherErrorEventHandler;
        }

        // The builder assigns the field only when Build returns, so a throw leaves it null and
        // reports failure.
        return _audiologistStreamPublisher is not null;
    }

    /// <summary>
    /// Safe to call with no publisher. Unpublishing is only attempted while the session has a
    /// connection.
    /// </summary>
    private void DestroyAudiologistStreamPublisher()
    {
        if (_audiologistStreamPublisher is not null)
        {
            try
            {
                if (_videoSession?.Connection is not null)
                {
                    _videoSession.Unpublish(_audiologistStreamPublisher);
                }

                _audiologistStreamPublisher.Error -= AudiologistVideoPublisherErrorEventHandler;
                DisposeAudiologistVideoTransformers();
            }
            catch (Exception exception)
            {
                RemoteProgrammingHelper.LogError("Error destroying the audiologist stream publisher.", exception);
            }
            finally
            {
                // The finally block disposes and clears the publisher even when unpublishing or
                // detaching the handler throws, so a rebuild never finds an old one.
                _audiologistStreamPublisher.Dispose();
                _audiologistStreamPublisher = null!;
                RemoteProgrammingHelper.LogInfo("The audiologist stream publisher is destroyed.");
            }
        }
    }

    /// <summary>
    /// Clearing the publisher's list first means it no longer holds the transformers when they are
    /// disposed below. Repeated calls do nothing once the field is null.
    /// </summary>
    private void DisposeAudiologistVideoTransformers()
    {
        if (_audiologistStreamPublisher?.VideoTransformers is not null)
        {
            _audiologistStreamPublisher.VideoTransformers = new List<VideoTransformer>();
        }

        if (_audiologistVideoTransformers is null)
        {
            return;
        }

        // Entries may be null, hence the null-conditional Dispose.
        foreach (var transformer in _audiologistVideoTransformers)
        {
            transformer?.Dispose();
        }
        
        _audiologistVideoTransformers = null;
    }

    /// <summary>
    /// Returns null with no camera selected or when capturer creation throws. With no camera, it
    /// also turns video publishing and its availability off.
    /// </summary>
    private VideoCapturer? CreateAudiologistCameraFromCurrentlySelectedCamera()
    {
        try
        {
            if (SelectedCamera is not null)
            {
                RemoteProgrammingHelper.LogInfo(Invariant($"Using camera device for audiologist video - {SelectedCamera.DisplayName}"));
                // Captures at the SDK's High resolution preset and 30 frames per second.
                return SelectedCamera.VideoDevice.CreateVideoCapturer(VideoCapturer.Resolution.High, VideoCapturer.FrameRate.Fps30);
            }
            else
            {
                IsAudiologistPublishingVideo = false;
                CanPublishAudiologistVideo = false;
            }
        }
        catch (Exception exception)
        {
            RemoteProgrammingHelper.LogError("Exception creating the audiologist camera device.", exception);
        }

        return null;
    }

    /// <summary>
    /// Switches OpenTok's input device to the selection. A null selection turns audio publishing
    /// off and marks it unavailable until a later refresh sets the flag again.
    /// </summary>
    private void UpdateAudioInputToCurrentlySelectedMicrophone()
    {
        try
        {
            if (SelectedMicrophone is not null)
            {
                RemoteProgrammingHelper.LogInfo(Invariant($"Using microphone device for audiologist input audio - {SelectedMicrophone.DisplayName}"));
                AudioDevice.SetInputAudioDevice(SelectedMicrophone.AudioDevice);
            }
            else
            {
                IsAudiologistPublishingAudio = false;
                CanPublishAudiologistAudio = false;
            }
        }
        catch (Exception exception)
        {
            RemoteProgrammingHelper.LogError("Exception creating the audiologist audio device.", exception);
        }
    }

    /// <summary>
    /// Switches OpenTok's output device. A null selection only clears CanOutputPatientAudio;
    /// nothing here mutes the patient.
    /// </summary>
    private void UpdateAudioOutputToCurrentlySelectedOutputDevice()
    {
        try
        {
            if (SelectedOutputDevice is not null)
            {
                RemoteProgrammingHelper.LogInfo(Invariant($"Using device for audiologist output audio - {SelectedOutputDevice.DisplayName}"));
                AudioDevice.SetOutputAudioDevice(SelectedOutputDevice.AudioDevice);
            }
            else
            {
                CanOutputPatientAudio = false;
            }
        }
        catch (Exception exception)
        {
            RemoteProgrammingHelper.LogError("Exception setting the audiologist output audio device.", exception);
        }
    }

    #endregion Audio and video device setup/update

    #region OpentTok session management

    /// <summary>
    /// Only one session at a time, so a second attach without a detach throws. The publisher is not
    /// published here; the Connected handler does that.
    /// </summary>
    public void AttachSession(ICloudVonageSession session)
    {
        if (_videoSession is not null)
        {
            throw new InvalidOperationException("The video chat is already attached to a session.");
        }

        _videoSession = session.ThrowIfNull(nameof(session));
        SubscribeToVideoSessionEvents();

        RemoteProgrammingHelper.LogInfo("The video chat is attached to the session.");
    }

    /// <summary>
    /// Reverses AttachSession so a new session can be attached. Subscribers are dropped from the
    /// map without being unsubscribed, and only IsPatientConnected is reset among the patient
    /// flags.
    /// </summary>
    public void DetachSession()
    {
        if (_videoSession is null)
        {
            throw new InvalidOperationException("The video chat is not currently attached to a session.");
        }

        if (_videoSession.Connection is not null && 
            _audiologistStreamPublisher is not null)
        {
            // publishing might still be going on (i.e., the session is still being created) so protect against it
            // being unpublished entirely at this point
            _videoSession.Unpublish(_audiologistStreamPublisher);
        }

        // Handlers are removed before the field is nulled, because they dereference _videoSession.
        UnsubscribeFromVideoSessionEvents();

        IsPatientConnected = false;
        _subscriberByStreamId.Clear();
        _videoSession = null;

        RemoteProgrammingHelper.LogInfo("The video chat is detached from the session.");
    }

    /// <summary>
    /// Audio and video changes share one handler, since both just refresh the two patient flags.
    /// </summary>
    private void SubscribeToVideoSessionEvents()
    {
        _videoSession.Connected += SessionConnectedEventHandler;
        _videoSession.Disconnected += SessionDisconnectedEventHandler;
        _videoSession.Error += SessionErrorEventHandler;
        _videoSession.StreamReceived += SessionStreamReceivedEventHandler;
        _videoSession.StreamDropped += SessionStreamDroppedEventHandler;
        _videoSession.StreamHasAudioChanged += SessionStreamInputDeviceChangedEventHandler;
        _videoSession.StreamHasVideoChanged += SessionStreamInputDeviceChangedEventHandler;
        _videoSession.ReconnectionStart += SessionReconnectionStartEventHandler;
        _videoSession.ReconnectionSuccess += SessionReconnectionSuccessEventHandler;
    }

    private void UnsubscribeFromVideoSessionEvents()
    {
        _videoSession.Connected -= SessionConnectedEventHandler;
        _videoSession.Disconnected -= SessionDisconnectedEventHandler;
        _videoSession.Error -= SessionErrorEventHandler;
        _videoSession.StreamReceived -= SessionStreamReceivedEventHandler;
        _videoSession.StreamDropped -= SessionStreamDroppedEventHandler;
        _videoSession.StreamHasAudioChanged -= SessionStreamInputDeviceChangedEventHandler;
        _videoSession.StreamHasVideoChanged -= SessionStreamInputDeviceChangedEventHandler;
        _videoSession.ReconnectionStart -= SessionReconnectionStartEventHandler;
        _videoSession.ReconnectionSuccess -= SessionReconnectionSuccessEventHandler;
    }

    /// <summary>
    /// Each new connection starts with an empty subscriber map and publishes the current publisher,
    /// if one was built.
    /// </summary>
    private void SessionConnectedEventHandler(object sender, EventArgs eventArgs)
    {
        _subscriberByStreamId.Clear();

        if (_audiologistStreamPublisher is not null)
        {
            _videoSession.Publish(_audiologistStreamPublisher);
        }

        RemoteProgrammingHelper.LogInfo("The video chat is connected to the session.");

    }

    private static void SessionDisconnectedEventHandler(object sender, EventArgs eventArgs)
    {
    }

    private static void SessionErrorEventHandler(object sender, Session.ErrorEventArgs eventArgs)
    {
    }

    /// <summary>
    /// Replaces any tracked subscriber with one for the new stream. It renders into the patient
    /// view and sets the patient flags from the stream's audio and video state.
    /// </summary>
    private void SessionStreamReceivedEventHandler(object sender, Session.StreamEventArgs eventArgs)
    {
        RemoteProgrammingHelper.LogInfo("The video chat received a stream from the patient.");

        // A patient should only have one stream for the session, because they only publish once
        // But defend against receiving multiple streams by dropping the previous one
        if (_subscriberByStreamId.Count > 0)
        {
            // With at most one entry, First is the previous patient stream. Unsubscribe errors are
            // ignored so the new stream can still be taken.
            var info = _subscriberByStreamId.First();

            try
            {
                _videoSession.Unsubscribe(info.Value);
            }
            catch
            {
            }

            // Removing the old key keeps the map at one entry, so the Add below does not collide
            // with a previous stream's Id.
            _subscriberByStreamId.Remove(info.Key);
        }

        var subscriber =
            new Subscriber.Builder(_context, eventArgs.Stream)
            {
                Renderer = _patientVideoRenderer
            }.Build();

        _videoSession.Subscribe(subscriber);
        // Keyed by stream Id so the dropped and changed handlers can tell whether an event is
        // about the tracked stream.
        _subscriberByStreamId.Add(eventArgs.Stream.Id, subscriber);

        IsPatientConnected = true;
        IsPatientPublishingAudio = eventArgs.Stream.HasAudio;
        IsPatientPublishingVideo = eventArgs.Stream.HasVideo;

        RemoteProgrammingHelper.LogInfo("The video chat subscribed to a stream from the patient.");
    }

    /// <summary>
    /// Ignores streams that are not tracked. For example, if stream S1 was replaced by S2, a later
    /// drop of S1 finds nothing and the flags stay set for S2.
    /// </summary>
    private void SessionStreamDroppedEventHandler(object sender, Session.StreamEventArgs eventArgs)
    {
        RemoteProgrammingHelper.LogInfo("The video chat lost a stream from the patient.");

        if (!_subscriberByStreamId.TryGetValue(eventArgs.Stream.Id, out var subscriber) || subscriber is null)
        {
            return;
        }

        try
        {
            // Unsubscribe errors are swallowed so the map entry and patient flags are still
            // cleared.
            _videoSession.Unsubscribe(subscriber);
        }
        catch
        {
        }

        _subscriberByStreamId.Remove(eventArgs.Stream.Id);

        IsPatientConnected = false;
        IsPatientPublishingAudio = false;
        IsPatientPublishingVideo = false;

        RemoteProgrammingHelper.LogInfo("The video chat unsubscribed from a stream from the patient.");
    }

    /// <summary>
    /// Updates the flags only for the tracked stream, so events for a replaced stream cannot
    /// overwrite the current patient's state.
    /// </summary>
    private void SessionStreamInputDeviceChangedEventHandler(object sender, Session.StreamEventArgs eventArgs)
    {
        if (_subscriberByStreamId.Count > 0 && _subscriberByStreamId.ContainsKey(eventArgs.Stream.Id))
        {
            IsPatientPublishingAudio = eventArgs.Stream.HasAudio;
            IsPatientPublishingVideo = eventArgs.Stream.HasVideo;
        }
    }

    /// <summary>
    /// Publisher errors are only logged, at info level, with the error code and description.
    /// </summary>
    private void AudiologistVideoPublisherErrorEventHandler(object sender, Publisher.ErrorEventArgs eventArgs)
    {
        RemoteProgrammingHelper.LogInfo(Invariant($"{eventArgs.ErrorCode} - {eventArgs.ErrorDescription}"));
    }

    // Sessions can reconnect when you temporarily lose connectivity
    // Since reconnections can fail, the experience for users is that your call gets dropped
    // To avoid this user pain, we can resubscribe to streams when the reconnection succeeds
    // If we don't, subscribers will not start receiving streams when the reconnection succeeds
    private void SessionReconnectionStartEventHandler(object sender, EventArgs e)
    {
        if (_subscriberByStreamId.Count > 0)
        {
            // The subscriber stays in the map, so the success handler below can resubscribe the
            // same object.
            _videoSession.Unsubscribe(_subscriberByStreamId.First().Value);
        }
    }

    // Sessions can reconnect when you temporarily lose connectivity
    // Since reconnections can fail, the experience for users is that your call gets dropped
    // To avoid this user pain, we can resubscribe to streams when the reconnection succeeds
    // If we don't, subscribers will not start receiving streams when the reconnection succeeds
    private void SessionReconnectionSuccessEventHandler(object sender, EventArgs e)
    {
        if (_subscriberByStreamId.Count > 0)
        {
            // Reuses the Subscriber kept during reconnection, and with it the patient renderer.
            _videoSession.Subscribe(_subscriberByStreamId.First().Value);
        }
    }

    #endregion OpentTok session management

    /// <summary>
    /// Reacts only to RemoteSessionStatus changes, compared by exact ordinal name.
    /// </summary>
    private void RemoteSessionManagerPropertyChangedEventHandler(object sender, PropertyChangedEventArgs eventArgs)
    {
        if (string.Equals(nameof(ICloudRemoteSessionStatusProvider.RemoteSessionStatus), eventArgs.PropertyName, StringComparison.Ordinal))
        {
            // Re-queries the end-session check, then re-raises the pass-through property so
            // bindings read the new status.
            EndSessionCommand.FireCanExecuteChanged();
            OnPropertyChanged(nameof(RemoteSessionStatus));
        }
    }
}
