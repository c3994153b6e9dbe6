/*
 * Plays tinnitus wizard stimuli directly on a connected hearing aid. Each apply method mutes bands
 * and then sets levels through the RAM update service, while the two getters read modeled acoustic
 * levels and stored digital band levels from the virtual hearing aid. Tinnitus services are
 * resolved only when the custom-stimulus wizard is supported. Device writes are also skipped
 * unless the instrument is connected and in fitting. A failed write is rethrown only while the aid
 * still verifies as connected; otherwise the error is absorbed and the side is switched to
 * live-disconnected mode.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

using ProFit.Application.FittingLogicCore;
using ProFit.Framework.Communications.FittingInterfacesAndTypes;
using PRINOZO.Common.ComponentFramework;
using PRINOZO.VirtualFitting.ComponentFramework;
using PRINOZO.VirtualFitting.ComponentFramework.Data;
using PRINOZO.VirtualFitting.Features;
using PRINOZO.VirtualFitting.Features.Framework;
using PRINOZO.VirtualFitting.HearingAid;
using PRINOZO.VirtualFitting.Services;
using PRINOZO.VirtualFitting.Services.RealEarModeling.ModeledOutput;
using PRINOZO.Fitting.Services.Tinnitus;
using PRINOZO.VirtualFitting.Features.Tinnitus;

namespace ProFit.Application.FittingViews.Tinnitus.Wizard
{
    public class TinnitusWizardDirectParameterUpdate : ITinnitusWizardDirectParameterUpdate
    {
        #region Private xtor and private members
        private readonly IFittingInstrument _fittingInstrument;
        /// <summary>
        /// Not readonly because it is replaced whenever the marketed hearing aid controller
        /// changes.
        /// </summary>
        private ITinnitusRamUpdateService _tinnitusRamUpdateService;
        private readonly ITinnitusModelingService _tinnitusModelingService;
        private readonly ITinnitusFeature _tinnitusFeature;

        private readonly IFittingInstrumentConnectionStatusServices _fittingInstrumentConnectionStatusServices;
        private readonly ISideConnectionStatusServices _sideConnectionStatusServices;
        /// <summary>
        /// Size of the band range muted by the apply methods; it stays 0 when the wizard is
        /// unsupported.
        /// </summary>
        private readonly int _tinnitusBandCount;
        #endregion

        public TinnitusWizardDirectParameterUpdate(IFittingInstrument fittingInstrument)
        {
            _fittingInstrument = fittingInstrument;

            // When the wizard is unsupported, the feature, modeling and RAM services stay null,
            // and the getters below return null instead of levels.
            if (_fittingInstrument.TinnitusManager.IsCustomStimulusWizardSupported)
            {
                _tinnitusFeature = _fittingInstrument.VirtualHearingAid.GetComponent<ITinnitusFeature>();
                _tinnitusModelingService = _fittingInstrument.VirtualHearingAid.GetComponent<ITinnitusModelingService>();
                _tinnitusRamUpdateService = _fittingInstrument.MarketedHearingAidController.HearingAidController.GetComponent<ITinnitusRamUpdateService>();
                _tinnitusBandCount = _fittingInstrument.TinnitusManager.TinnitusBandCount;
            }

            // Connection services are resolved in every case, because the support check and
            // IsConnectedAsync use them.
            _fittingInstrumentConnectionStatusServices = fittingInstrument.SideCommServices.GetInterface<IFittingInstrumentConnectionStatusServices>();
            _sideConnectionStatusServices = fittingInstrument.SideCommServices.GetInterface<ISideConnectionStatusServices>();

            _fittingInstrument.MarketedHearingAidControllerChanged += FittingInstrument_MarketedHearingAidControllerChanged;
        }

        private void FittingInstrument_MarketedHearingAidControllerChanged(object sender, System.EventArgs e)
        {
            // Keeps device writes aimed at the current controller's service.
            _tinnitusRamUpdateService = _fittingInstrument.MarketedHearingAidController.HearingAidController.GetComponent<ITinnitusRamUpdateService>();
        }

        private bool SupportsDirectParameterUpdates => _fittingInstrument.TinnitusManager.IsCustomStimulusWizardSupported && _sideConnectionStatusServices.IsInstrumentConnectedAndInFitting;

        public async Task ApplyAdjustmentLevelsMutingOtherBandsAsync(IEnumerable<int> bands)
        {
            // Return if we don't support direct programming updates
            if (!SupportsDirectParameterUpdates) return;

            try
            {
                var featurePreset = _tinnitusFeature.FeaturePresets[_fittingInstrument.CurrentPresetIndex];

                // Get spectrum in digital for the bands to be programmed
                var digitalLevelsPerBand = new Dictionary<int, int>();

                // Each requested band takes its level from the current preset's digital sub-band
                // shaping; a repeated band just overwrites the same key.
                foreach (var band in bands)
                {
                    var existingDigitalLevel = GetTinnitusBandDigitalLevels();
                    digitalLevelsPerBand[band] = existingDigitalLevel[band];
                }

                // mute other bands
                var bandsToMute = Enumerable.Range(0, _tinnitusBandCount).Except(bands).ToList();
                // The complement is muted before programming; with 4 bands and bands {1, 3}, bands
                // [0, 2] are muted and then levels are set for 1 and 3.
                await _tinnitusRamUpdateService.MuteTinnitusStimulusBandsAsync(bandsToMute).ConfigureAwait(false);

                // program bands
                await _tinnitusRamUpdateService.SetTinnitusStimulusLevelsAsync(digitalLevelsPerBand).ConfigureAwait(false);
            }
            catch
            {
                // The error is rethrown only if the aid still verifies as connected; after a
                // dropped connection it is absorbed, because IsConnectedAsync has already switched
                // the side to live-disconnected mode.
                if (await IsConnectedAsync().ConfigureAwait(false)) { throw; }
            }

        }

        public async Task ApplyMDLLevelsMutingOtherBandsAsync(IEnumerable<int> bands)
        {
            // Return if we don't support direct programming updates
            if (!SupportsDirectParameterUpdates) return;

            try
            {
                // Every band is muted first, and then the service sets only the requested bands to
                // their minimum detection levels.
                await _tinnitusRamUpdateService.MuteTinnitusStimulusBandsAsync(Enumerable.Range(0, _tinnitusBandCount).ToList()).ConfigureAwait(false);
                await _tinnitusRamUpdateService.SetTinnitusStimulusToMinimumDetectionLevelsAsync(bands).ConfigureAwait(false);
            }
            catch
            {
                if (await IsConnectedAsync().ConfigureAwait(false)) { throw; }
            }

        }

        public async Task ApplyMMLLevelsMutingOtherBandsAsync(IEnumerable<int> bands)
        {
            // Return if we don't support direct programming updates
            if (!SupportsDirectParameterUpdates) return;

            try
            {
                // Same order as the detection-level path, using minimum masking levels.
                await _tinnitusRamUpdateService.MuteTinnitusStimulusBandsAsync(Enumerable.Range(0, _tinnitusBandCount).ToList()).ConfigureAwait(false);
                await _tinnitusRamUpdateService.SetTinnitusStimulusToMinimumMaskingLevelsAsync(bands).ConfigureAwait(false);
            }
            catch
            {
                if (await IsConnectedAsync().ConfigureAwait(false)) { throw; }
            }
        }

        public double[] GetTinnitusBandAcousticLevels(CouplerMode? couplerMode = null)
        {
            // Null when the modeling service was not resolved; without a coupler argument, the
            // instrument's model coupler is used.
            return _tinnitusModelingService?.GetModeledTinnitusStimulus(_fittingInstrument.CurrentPresetIndex, couplerMode ?? _fittingInstrument.ModelAndTargetParameters.Coupler).ValuesList.ToArray();
        }

        public int[] GetTinnitusBandDigitalLevels()
        {
            // Reads the active preset's stored sub-band shaping; null when the tinnitus feature
            // was not resolved.
            return _tinnitusFeature?.FeaturePresets[_fittingInstrument.CurrentPresetIndex].TinnitusTherapySubBandShaping.ToArray();
        }

        public async Task MuteTinnitusBandsAsync()
        {
            // Return if we don't support direct programming updates
            if (!SupportsDirectParameterUpdates) return;

            try
            {
                // mute bands
                await _tinnitusRamUpdateService.MuteTinnitusStimulusBandsAsync(Enumerable.Range(0, _tinnitusBandCount).ToList()).ConfigureAwait(false);
            }
            catch
            {
                if (await IsConnectedAsync().ConfigureAwait(false)) { throw; }
            }
        }

        private async Task<bool> IsConnectedAsync()
        {
            //check connection status
            var connected = await _fittingInstrumentConnectionStatusServices.VerifyHearingAidIsConnectedInLiveFittingAsync().ConfigureAwait(false);

            //if we got Disconnect while Connected, go to Simulator State
            //if this is called asyncronously from FittingWindow, the Fitting window may close and dispose everything before this gets called, so check
            if (!connected && !_sideConnectionStatusServices.IsInLiveDisconnectedMode)
            {
                _sideConnectionStatusServices.ForceLiveDisconnectedMode();
            }

            return connected;
        }
    }
}
