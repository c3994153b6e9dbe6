/*
 * Commits the indicator ID parameter to the instrument. When pending feature changes are
 * committed, it reads the phrase IDs now on the device and checks the pending ID list against
 * them. It then downloads a phrase for each preset index whose ID or pending memory environment
 * differs. Downloads run one at a time in index order, each wrapped by a DownloadStarted and a
 * DownloadComplete event. A failed download is logged and reported through the completion event
 * without stopping the loop, while an invalid ID list throws before any download.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using PRINOZO.Common.ComponentFramework;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Common.Extensions.System;
using PRINOZO.Common.Logging;
using PRINOZO.Fitting.Services.Framework;
using PRINOZO.FCP.FirmwareServices.ToneGeneration;

namespace PRINOZO.Fitting.Services.SpeechLanguageLoading.Implementation
{
    /// <summary>
    ///     Provides the ability to load new phrases into the instrument.
    /// </summary>
    public class IndicatorPhraseLoadingService : IIndicatorPhraseLoadingService
    {
        #region Fields

        /// <summary>
        /// Not set by the constructor; it is marked for supply through the NeedsDependency
        /// attribute and is used only in the indicator ID branch of the commit.
        /// </summary>
        [NeedsDependency]
        private readonly IIndicatorPhraseService _indicatorPhraseService;

        /// <summary>
        /// Optional dependency, so it may be null; the commit's null-conditional check treats null
        /// as not reading correcting parameters from the aid.
        /// </summary>
        [NeedsDependency(Required = false)]
        private readonly ICorrectingParametersReadFromAidMonitor _correctingParametersReadFromAidMonitor;

        private readonly ICategorizedLogger _logger;

        private readonly IIndicatorPhraseParameterIdentifierProvider _indicatorPhraseParameterIdentifierProvider;

        #endregion

        /// <summary>
        ///     This service needs to run after the speech/language loading services.
        /// </summary>
        public IReadOnlyList<Type> NeedsToRunAfter => new[] { typeof(PostNapaSpeechLanguageLoadingService), typeof(PiccoloSpeechLanguageLoadingService) };

        /// <summary>
        ///     Occurs when phrase downloads are started.
        /// </summary>
        public event EventHandler<PhraseDownloadStartedEventArgs> DownloadStarted;

        /// <summary>
        ///     Occurs when phrase downloads are completed.
        /// </summary>
        public event EventHandler<PhraseDownloadCompleteEventArgs> DownloadComplete;

        #region Public constructors

        /// <summary>
        ///     Creates a new instance of the <see cref="IndicatorPhraseLoadingService" /> class.
        /// </summary>
        /// <param name="indicatorPhraseParameterIdentifierProvider">
        ///     Provides indicator phrase parameter identifiers for the target firmware platform.
        /// </param>
        /// <param name="logger">Used to log information about the service. If <see langword="null" />, the common logger is used.</param>
        public IndicatorPhraseLoadingService(IIndicatorPhraseParameterIdentifierProvider indicatorPhraseParameterIdentifierProvider, Logger logger)
        {
            // A null logger falls back to the common logger, and the result is bound to this
            // instance's category.
            _logger = (logger ?? Logger.Common()).BindCategory(this);
            // Throws at construction if the provider is null, since every commit asks it for
            // parameter identifiers.
            _indicatorPhraseParameterIdentifierProvider = indicatorPhraseParameterIdentifierProvider.ThrowIfNull(nameof(indicatorPhraseParameterIdentifierProvider));

            _logger.Info("Created IndicatorPhraseLoadingService.");
        }

        #endregion

        /// <summary>
        ///     Commits changes from the target modeled instrument values.
        /// </summary>
        /// <param name="pendingParameterValues">Modeled instrument values to be committed.</param>
        /// <returns>Task that represents the asynchronous operation.</returns>
        public async Task OnCommitingFeatureChangesAsync(ReadOnlyModeledInstrumentValues pendingParameterValues)
        {
            if (_correctingParametersReadFromAidMonitor?.AreCorrectingParametersReadFromAid == true)
            {
                // While correcting parameters are read from the aid, the whole indicator commit is
                // skipped and nothing is downloaded.
                _logger.Info("IndicatorID parameter is ignored for initial parameter set loading.");
            }
            else
            {
                var indicatorIdParameter = _indicatorPhraseParameterIdentifierProvider.IndicatorIdParameterIdentifier;
                if (pendingParameterValues.TryGetValue(indicatorIdParameter, out var indicatorIdValue))
                {
                    _logger.Info("Committing IndicatorID parameter.");

                    var currentIndicatorIds = await _indicatorPhraseService.GetCurrentPhraseIdsAsync().ConfigureAwait(false);
                    // Only a List<int> is accepted; any other value type, including other int
                    // collections, becomes null and fails the check. Example: the device holds 4
                    // IDs and the pending list has 3, so the method throws before downloading
                    // anything.
                    var indicatorIds = indicatorIdValue as List<int>;
                    if (indicatorIds == null || indicatorIds.Count != currentIndicatorIds.Count)
                    {
                        _logger.Error($"IndicatorID parameter data is invalid. Aborting.");
                        throw new InvalidOperationException("IndicatorID parameter data is invalid.");
                    }

                    foreach (var i in indicatorIds)
                    {
                        _logger.Debug($"Indicator ID: {i}");
                    }

                    // Both lists have equal length here, so presetIndex is valid for each of them.
                    for (int presetIndex = 0; presetIndex < indicatorIds.Count; presetIndex++)
                    {
                        var presetParameter = _indicatorPhraseParameterIdentifierProvider.GetMemoryEnvironmentParameterIdentifier(presetIndex);
                        var presetHasPendingValue = pendingParameterValues.ContainsKey(presetParameter) && pendingParameterValues[presetParameter] != null;
                        // The && short-circuits, so the device preset environment is read only
                        // when a non-null pending value exists for that preset.
                        var presetHadDifferentValue = presetHasPendingValue && !pendingParameterValues[presetParameter].Equals(await _indicatorPhraseService.GetCurrentPresetEnvironmentAsync(presetIndex).ConfigureAwait(false));
                        // Example: device IDs [5, 7], pending IDs [5, 9] and no pending preset
                        // values give one download, for index 1 with phrase 9.
                        if ((presetHasPendingValue && presetHadDifferentValue) || currentIndicatorIds[presetIndex] != indicatorIds[presetIndex])
                        {
                            _logger.Info(FormattableString.Invariant($"IndicatorID differs from device value for index {presetIndex}, updating phrase bytes."));

                            DownloadStarted?.Invoke(this, new PhraseDownloadStartedEventArgs(presetIndex));
                            // Awaited before the next index, so the started and complete events of
                            // one preset never interleave with another's.
                            var succeeded = await this.DownloadPhraseAsync(indicatorIds[presetIndex], presetIndex).ConfigureAwait(false);
                            DownloadComplete?.Invoke(this, new PhraseDownloadCompleteEventArgs(presetIndex, succeeded));
                        }
                    }
                }
                else
                {
                    _logger.Info("Not committing IndicatorID parameter.");
                }
            }
        }

        #region Private methods

        /// <summary>
        /// Sends one phrase to one preset and turns any exception into a false result, so the
        /// commit loop keeps going after a failure.
        /// </summary>
        private async Task<bool> DownloadPhraseAsync(int phraseId, int presetIndex)
        {
            try
            {
                await _indicatorPhraseService.UpdateIndicatorPhraseAsync(phraseId, presetIndex, true).ConfigureAwait(false);
            }
            catch (Exception e)
            {
                _logger.Error(FormattableString.Invariant($"Error downloading phrase data for phrase. Phrase ID:{phraseId}, Index:{presetIndex}"), e.UnwrapAggregateException());
                return false;
            }

            return true;
        }

        #endregion
    }
}
