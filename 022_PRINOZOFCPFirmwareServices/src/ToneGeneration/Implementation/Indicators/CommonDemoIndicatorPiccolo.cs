/*
 * Base for demo indicators that read cue settings from their own parameter context, copy them into
 * the shared IndicatorDemo context, and play the indicator through a start command while watching
 * user-interface status notifications. The helpers chain together:
 * GetIndicatorDigitalInstrumentValuesAsync reads every id that GetSharedDemoIndicatorDigitalValues
 * looks up. PlayDemoIndicatorAsync returns once the device reports the indicator in progress and
 * then no longer in progress, or once the wait times out. Subclasses supply PlayAsync and may add
 * parameters through GetAdditionalAssociatedParameters.
 */
#region Using Directives

using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using PRINOZO.Common.ComponentFramework;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Common.Extensions.System;
using PRINOZO.Common.Logging;
using PRINOZO.FCP.Parameters.Interfaces;
using PRINOZO.FCP.Protocols.Piccolo.Generated;

#endregion Using Directives

namespace PRINOZO.FCP.FirmwareServices.ToneGeneration.Implementation.Indicators
{
    public abstract class CommonDemoIndicatorPiccolo : IDemoIndicator
    {
        #region Lifecycle

        protected CommonDemoIndicatorPiccolo(string indicatorContext, bool isToneIndicator,
                                             TimeSpan maxTimeToWaitWhilePlaying,
                                             IAudStartIndicatorV1Command audioStartIndicatorCommand,
                                             IUserInterfaceStatusChangedEventManager
                                                 userInterfaceStatusChangedEventManager,
                                             ICategorizedLogger logger = null)
        {
            // An empty context is rejected as well as null, with ArgumentNullException in both
            // cases, because every parameter id below is built from it.
            if (string.IsNullOrEmpty(indicatorContext))
            {
                throw new ArgumentNullException("indicatorContext");
            }

            _maxTimeToWaitWhilePlaying = maxTimeToWaitWhilePlaying;

            _indicatorContext = indicatorContext;
            _isToneIndicator = isToneIndicator;
            _logger = logger ?? DiscardCategorizedLogger.Common;

            // The five ids share the caller's context and differ only in name;
            // GetSharedDemoIndicatorDigitalValues copies each of them to the same name under
            // DemoIndicatorContextName.
            _isPreCueEnabledParameterId = new ParameterIdentifier(indicatorContext, "PreCueEnable");
            _isPostCueEnabledParameterId = new ParameterIdentifier(indicatorContext, "PostCueEnable");
            _repeatCountParameterId = new ParameterIdentifier(indicatorContext, "RepeatCount");
            _repeatDelayParameterId = new ParameterIdentifier(indicatorContext, "RepeatDelay");
            _cueLevelToneParameterId = new ParameterIdentifier(indicatorContext, "CueLevelTone");

            _audioStartIndicatorCommand = audioStartIndicatorCommand;
            _userInterfaceStatusChangedEventManager = userInterfaceStatusChangedEventManager;
        }

        #endregion Lifecycle

        #region Properties

        public IEnumerable<ParameterIdentifier> AssociatedParameters
        {
            get
            {
                // Built on first access and cached. Concat is lazy, so
                // GetAdditionalAssociatedParameters is called only once, but the sequence it
                // returned is enumerated again each time this property is enumerated. A null from
                // the override counts as no extras.
                if (_associatedParameters == null)
                {
                    _associatedParameters =
                        new[]
                        {
                            _isPostCueEnabledParameterId,
                            _isPreCueEnabledParameterId,
                            _repeatCountParameterId,
                            _repeatDelayParameterId,
                            _cueLevelToneParameterId
                        }.Concat(GetAdditionalAssociatedParameters() ?? new ParameterIdentifier[0]);
                }

                return _associatedParameters;
            }
        }

        #endregion Properties

        public abstract Task PlayAsync();

        /// <summary>
        /// Target context for the values sent to the device, the same for every subclass whatever
        /// its own _indicatorContext.
        /// </summary>
        protected const string DemoIndicatorContextName = "IndicatorDemo";
        private readonly bool _isToneIndicator;
        private readonly TimeSpan _maxTimeToWaitWhilePlaying;
        private readonly ParameterIdentifier _isPostCueEnabledParameterId;
        private readonly ParameterIdentifier _isPreCueEnabledParameterId;
        private readonly ParameterIdentifier _repeatCountParameterId;
        private readonly ParameterIdentifier _repeatDelayParameterId;
        private readonly ParameterIdentifier _cueLevelToneParameterId;
        private IEnumerable<ParameterIdentifier> _associatedParameters;

        /// <summary>
        /// Not assigned in this class; ParameterAccess returns whatever this NeedsDependency field
        /// holds.
        /// </summary>
        [NeedsDependency]
        private readonly IDigitalParameterAccess _parameterAccess;

        private readonly IAudStartIndicatorV1Command _audioStartIndicatorCommand;
        private readonly IUserInterfaceStatusChangedEventManager _userInterfaceStatusChangedEventManager;

        protected readonly string _indicatorContext;
        protected readonly ICategorizedLogger _logger;

        /// <summary>
        /// Reads all AssociatedParameters in one call, so the result covers every id that
        /// GetSharedDemoIndicatorDigitalValues indexes, plus any subclass extras.
        /// </summary>
        protected async Task<DigitalInstrumentValues> GetIndicatorDigitalInstrumentValuesAsync()
        {
            return
                await
                ParameterAccess.ReadValuesAsync(AssociatedParameters).ConfigureAwait(false);
        }

        /// <summary>
        /// Copies the five cue settings to the same names under IndicatorDemo, adding
        /// IndicatorEnable fixed to true and ToneEnable taken from the constructor flag. Every
        /// lookup on values must succeed, so pass a result that holds all five ids, such as the one
        /// from GetIndicatorDigitalInstrumentValuesAsync.
        /// </summary>
        protected DigitalInstrumentValues GetSharedDemoIndicatorDigitalValues(DigitalInstrumentValues values)
        {
            var piccoloRepresentation = new DigitalInstrumentValues
            {
                [new ParameterIdentifier(DemoIndicatorContextName, "IndicatorEnable")] = true,
                [new ParameterIdentifier(DemoIndicatorContextName, "ToneEnable")] = _isToneIndicator,
                [new ParameterIdentifier(DemoIndicatorContextName, "PreCueEnable")] = values[_isPreCueEnabledParameterId],
                [new ParameterIdentifier(DemoIndicatorContextName, "PostCueEnable")] = values[_isPostCueEnabledParameterId],
                [new ParameterIdentifier(DemoIndicatorContextName, "RepeatCount")] = values[_repeatCountParameterId],
                [new ParameterIdentifier(DemoIndicatorContextName, "RepeatDelay")] = values[_repeatDelayParameterId],
                [new ParameterIdentifier(DemoIndicatorContextName, "CueLevelTone")] = values[_cueLevelToneParameterId]
            };

            return piccoloRepresentation;
        }

        protected virtual IEnumerable<ParameterIdentifier> GetAdditionalAssociatedParameters()
        {
            return new ParameterIdentifier[0];
        }

        protected IDigitalParameterAccess ParameterAccess
        {
            get { return _parameterAccess; }
        }

        protected async Task PlayDemoIndicatorAsync(int numberOfTimesToPlay)
        {
            // RunContinuationsAsynchronously stops the code after the await from running inline on
            // the thread that raises the status event inside TrySetResult.
            var indicatorIsPlayingTaskSource = new TaskCompletionSource<object>(TaskCreationOptions.RunContinuationsAsynchronously);
            bool indicatorIsPlayingNotificationReceived = false;

            // The wait completes only after an in-progress notification is followed by a
            // not-in-progress one, so an idle status that arrives before playback begins does not
            // end it. TrySetResult ignores further idle notifications after completion.
            EventHandler<IUiStatusChangedV1Notification> piccoloEventReceivedHandler = (sender, e) =>
            {
                if (indicatorIsPlayingNotificationReceived && !e.IndicatorInProgress)
                {
                    indicatorIsPlayingTaskSource.TrySetResult(true);
                }
                else if (e.IndicatorInProgress)
                {
                    indicatorIsPlayingNotificationReceived = true;
                }
            };

            // The handler is attached before subscribing and starting, so no notification raised
            // during either call is missed.
            _userInterfaceStatusChangedEventManager.StatusChangedReceived += piccoloEventReceivedHandler;

            try
            {
                await _userInterfaceStatusChangedEventManager.SubscribeAsync().ConfigureAwait(false);

                // The count is narrowed to a byte; in an unchecked context, values outside 0 to
                // 255 wrap, for example 256 becomes 0.
                await _audioStartIndicatorCommand.StartIndicatorAsync((byte)numberOfTimesToPlay).ConfigureAwait(false);

                // The WithTimeout extension bounds the wait by the maxTimeToWaitWhilePlaying given
                // at construction.
                await indicatorIsPlayingTaskSource.Task.WithTimeout(_maxTimeToWaitWhilePlaying).ConfigureAwait(false);
            }
            finally
            {
                // This runs after success, timeout or failure alike. The handler is removed first,
                // so a late notification can no longer reach this call's task source.
                _userInterfaceStatusChangedEventManager.StatusChangedReceived -= piccoloEventReceivedHandler;

                // Unsubscribe errors are logged and swallowed, so they neither hide an exception
                // from the try block nor fail a completed play.
                try
                {
                    await _userInterfaceStatusChangedEventManager.UnsubscribeAsync().ConfigureAwait(false);
                }
                catch (Exception ex)
                {
                    _logger.Info("Exception occurred when unsubscribing from UIStatusChanged", ex);
                }
            }
        }
    }
}
