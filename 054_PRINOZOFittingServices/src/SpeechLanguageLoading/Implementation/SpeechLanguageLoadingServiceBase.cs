using System;
using System.Collections.Generic;
using PRINOZO.Common.ComponentFramework;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Common.ComponentFramework.Utils;
using PRINOZO.Common.Extensions.System;
using PRINOZO.Common.Logging;
using PRINOZO.FCP.FirmwareServices.ToneGeneration;
using PRINOZO.Fitting.Services.Framework;
using PRINOZO.VirtualFitting.Features.Indicators;
using System.Threading.Tasks;

namespace PRINOZO.Fitting.Services.SpeechLanguageLoading.Implementation
{
    /// <summary>
    /// This base class handles the commit hook and decides whether a download is needed; the
    /// subclasses do the device-specific download.
    /// </summary>
    public abstract class SpeechLanguageLoadingServiceBase : ISpeechLanguageLoadingService, ICommitFeatureChangesListener, ISortableByType
    {
        #region Fields

        [NeedsDependency]
        protected readonly IIndicatorsFeature _indicatorsFeature;

        [NeedsDependency(Required = false)]
        private readonly ICorrectingParametersReadFromAidMonitor _correctingParametersReadFromAidMonitor;

        [NeedsDependency]
        protected readonly ISpeechLanguageDownloadListener _speechLanguageDownloadListener; 

        protected readonly ICategorizedLogger _logger;

        #endregion

        #region ISortableByType Members

        public IReadOnlyList<Type> NeedsToRunAfter
        {
            get { return null; }
        }

        #endregion

        #region Protected Properties

        protected IIndicatorPhraseParameterIdentifierProvider IndicatorPhraseParameterIdentifierProvider { get; }

        #endregion

        #region Constructors

        protected SpeechLanguageLoadingServiceBase(IIndicatorPhraseParameterIdentifierProvider indicatorPhraseParameterIdentifierProvider, Logger logger)
        {
            IndicatorPhraseParameterIdentifierProvider = indicatorPhraseParameterIdentifierProvider.ThrowIfNull("indicatorPhraseParameterIdentifierProvider");
            _logger = (logger ?? Logger.Common()).BindCategory(this);
            _logger.Info("Created SpeechLanguageLoadingService.");
        }

        #endregion

        #region ICommitFeatureChangesListener Members

        public async Task OnCommitingFeatureChangesAsync(ReadOnlyModeledInstrumentValues pendingParameterValues)
        {
            // While correcting parameters are being read back from the aid, the committed speech
            // set is only a readback value, so nothing is downloaded.
            if (_correctingParametersReadFromAidMonitor?.AreCorrectingParametersReadFromAid == true)
            {
                _logger.Info("SpeechSetIdentifier parameter is ignored for initial parameter set loading.");
                return;
            }

            var parameterId = IndicatorPhraseParameterIdentifierProvider.SpeechSetParameterIdentifier;
            object speechSetIdentifier;
            if (pendingParameterValues.TryGetValue(parameterId, out speechSetIdentifier))
            {
                _logger.Info("Commiting SpeechSetIdentifier parameter.");
                // The raw committed parameter value is mapped back to a language position. An
                // unknown value is expected to resolve to None, which skips the download.
                var newLanguage = _indicatorsFeature.SpeechLanguageAdjustment.PositionMap.FindBestPositionForValues(new[] { speechSetIdentifier });
                if (newLanguage == IndicatorSpeechLanguage.None)
                {
                    // Disabling phrases is not supported on all platforms
                    // If we don't have any phrases available on the device right now then don't try to download new phrases
                    _logger.Info("Setting {0} to None. Language will not be downloaded.".FormatInvariantCulture(nameof(IndicatorSpeechLanguage)));
                }
                // When the current phrase set matches what the device has, do nothing
                else
                {
                    var currentVoiceSetId = await GetCurrentVoiceSetIdAsync().ConfigureAwait(false);
                    // The int id is boxed and compared with Equals, so this matches only when the
                    // pending value is also a boxed int of the same value.
                    if (currentVoiceSetId.Equals(speechSetIdentifier))
                    {
                        _logger.Info("SpeechSetIdentifier matches device value.");
                    }
                    // When we choose a language, first download the language, then commit the firmware.
                    // If the user exits the application after choosing a language, the download will complete
                    // before opening the application again.
                    else
                    {
                        _logger.Info("SpeechSetIdentifier changed, updating indicator languages.");
                        try
                        {
                            // The download is awaited before the commit continues, so the phrases
                            // are on the device before the firmware parameters are committed.
                            await DownloadSpeechLanguageAsync(newLanguage).ConfigureAwait(false);
                        }
                        catch (OperationCanceledException)
                        {
                            _logger.Info("Speech language download canceled.");
                        }
                    }
                }
            }
            else
            {
                _logger.Info("Not commiting SpeechSetIdentifier parameter.");
            }
        }

        /// <summary>
        /// This always downloads, with no check against the device's voice set. It is used for
        /// memory-profile import, where phrases must be rewritten.
        /// </summary>
        public async Task WriteVoiceIndicatorsPhrasesToDeviceAsync()
        {
            // Update indicator language to default when no speech language information is provided.
            // This only applies to memory profiles
            // This is common to post and pre napa platform, so should be used only when indicator speech phrases are supported.
            if (_indicatorsFeature != null) 
            {
                // Always download speech language for Memory Profile import
                var speechLanguage = _indicatorsFeature.SpeechLanguageAdjustment.Position;
                await DownloadSpeechLanguageAsync(speechLanguage).ConfigureAwait(false);
            }
        }
        #endregion

        #region Abstract Methods

        protected abstract Task DownloadSpeechLanguageAsync(IndicatorSpeechLanguage language);
        protected abstract Task<int> GetCurrentVoiceSetIdAsync();

        #endregion
    }
}
