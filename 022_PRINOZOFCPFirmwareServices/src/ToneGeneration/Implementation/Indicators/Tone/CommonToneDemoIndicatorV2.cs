/*
 * Plays a version 2 tone demo indicator. It copies the device's indicator tone, together with the
 * shared settings prepared by the base class, into the demo indicator parameters, writes them to
 * the device and then triggers playback.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Common.Logging;
using PRINOZO.FCP.Parameters.Interfaces;
using PRINOZO.FCP.Protocols.SSI.Wired.Commands;

namespace PRINOZO.FCP.FirmwareServices.ToneGeneration.Implementation.Indicators.Tone
{
    public class CommonToneDemoIndicatorV2 : CommonDemoIndicatorV2
    {
        private readonly ParameterIdentifier _toneParameterId;

        public CommonToneDemoIndicatorV2(string indicatorName, ICategorizedLogger logger = null)
            : base(indicatorName, true, logger)
        {
            _toneParameterId = CreateIndicatorParameterId("IndicatorTone");
        }

        /// <summary>
        /// The writes are committed and awaited before the play command, so playback uses the
        /// values just written.
        /// </summary>
        public override async Task PlayAsync()
        {
            _logger.Info("Playing tone indicator: {0}", _indicatorName);

            var demoParameterValues = new DigitalInstrumentValues(
                _serializationMode.ParameterSerializerFor<DemoIndicatorToneParametersV2>()
                .GetParameterValues(CreateDemoIndicatorParameters()));
            ParameterAccess.WriteValues(demoParameterValues);
            await ParameterAccess.CommitWritesAsync(true).ConfigureAwait(false);

            _playIndicatorCommand.PlayIndicator(Indicator.PlayNow);
        }

        private DemoIndicatorToneParametersV2 CreateDemoIndicatorParameters()
        {
            var demoParameters = new DemoIndicatorToneParametersV2();
            SetSharedParameters(demoParameters);
            demoParameters.Tone = ParameterAccess.ReadValue<MultiTone>(_toneParameterId);
            return demoParameters;
        }

        /// <summary>
        /// Adds the tone parameter to the ones the base class associates with this indicator.
        /// </summary>
        protected override IEnumerable<ParameterIdentifier> GetAdditionalAssociatedParameters()
        {
            return new [] { _toneParameterId };
        }
    }
}
