/*
 * Plays a tone indicator through the shared demo indicator on the Piccolo path. PlayAsync reads
 * this indicator's digital parameter values and builds the shared demo value set from them. It
 * then copies this context's IndicatorTone value into the demo context. The set is written,
 * committed, every context is refreshed, and only then is the demo played, so the device holds the
 * new tone before playback starts. GetAdditionalAssociatedParameters adds the tone parameter to
 * those the base class links to this indicator.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Common.ComponentFramework.Utils;
using PRINOZO.Common.Logging;
using PRINOZO.FCP.Parameters.Interfaces;
using PRINOZO.FCP.Protocols.Piccolo.Generated;
using PRINOZO.FCP.Protocols.SSI.Wired.Commands;

namespace PRINOZO.FCP.FirmwareServices.ToneGeneration.Implementation.Indicators.Tone
{
    public class CommonToneDemoIndicatorPiccolo : CommonDemoIndicatorPiccolo
    {
        #region Fields

        private readonly ILpiRefreshContextsV1Command _refreshContextCommand;

        /// <summary>
        /// Points at IndicatorTone inside this indicator's own context, so each instance reads the
        /// tone of its own indicator and not the demo's.
        /// </summary>
        private readonly ParameterIdentifier _toneParameterId;

        #endregion

        #region Constructor

        public CommonToneDemoIndicatorPiccolo(string indicatorContext, TimeSpan maxTimeToWaitWhilePlaying,
            IAudStartIndicatorV1Command audioStartIndicatorCommand,
            IUserInterfaceStatusChangedEventManager userInterfaceStatusChangedEventManager,
            ILpiRefreshContextsV1Command refreshContextCommand,
            ICategorizedLogger logger = null)
            : base(indicatorContext, true, maxTimeToWaitWhilePlaying, audioStartIndicatorCommand, userInterfaceStatusChangedEventManager, logger)
        {
            _refreshContextCommand = refreshContextCommand;

            _toneParameterId = new ParameterIdentifier(indicatorContext, "IndicatorTone");
        }

        #endregion

        public override async Task PlayAsync()
        {
            _logger.Info("Playing tone indicator: {0}", _indicatorContext);
            var indicatorDigitalParameters =
                await GetIndicatorDigitalInstrumentValuesAsync().ConfigureAwait(false);

            // Holds the values shared by every demo indicator; the tone-specific value is added to
            // it next.
            var demoIndicator = GetSharedDemoIndicatorDigitalValues(indicatorDigitalParameters);

            // Moves the tone from the indicator's context key to the demo context key, so the demo
            // plays this indicator's tone.
            demoIndicator[new ParameterIdentifier(DemoIndicatorContextName, "IndicatorTone")] =
                indicatorDigitalParameters[_toneParameterId];

            ParameterAccess.WriteValues(demoIndicator, MirroredParameterOption.MirrorToBothWhenAvailable);

            // Commit, then refresh, then play: each step needs the one before it so the device
            // plays the values just written.
            await ParameterAccess.CommitWritesAsync().ConfigureAwait(false);
            await _refreshContextCommand.RefreshAllContextsAsync().ConfigureAwait(false);
            await PlayDemoIndicatorAsync(1).ConfigureAwait(false);
        }

        protected override IEnumerable<ParameterIdentifier> GetAdditionalAssociatedParameters()
        {
            // Returns only the tone parameter; the base class gets it from here rather than from
            // the constructor.
            return new[] { _toneParameterId };
        }
    }
}
