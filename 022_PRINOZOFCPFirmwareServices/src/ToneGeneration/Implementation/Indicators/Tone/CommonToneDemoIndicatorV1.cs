/*
 * Builds version 1 demo indicator parameters for a tone indicator from a tone parameter and three
 * settings: sine generator enable, unique tone enable and tone index. The public constructors
 * choose how those settings are obtained. They are either read from device parameters, optionally
 * as one element of a list-valued parameter, or fixed at construction. Both routes funnel into the
 * protected constructor, which turns them into closures over the base class's ParameterAccess.
 * CreateDemoIndicatorParameters assembles the result through virtual hooks, so derived indicators
 * can replace how the master enable, sine generator and tone index are obtained.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Common.Logging;
using PRINOZO.FCP.Parameters.Interfaces;
using PRINOZO.FCP.Protocols.SSI.Wired.Commands;

namespace PRINOZO.FCP.FirmwareServices.ToneGeneration.Implementation.Indicators.Tone
{
    public class CommonToneDemoIndicatorV1 : CommonDemoIndicatorV1
    {
        private readonly ParameterIdentifier _toneParameterId;

        private readonly Func<bool> _isSineGenEnabledFunc;
        private readonly Func<bool> _isUniqueToneEnabledFunc;
        private readonly Func<int> _toneIndexFunc;
        private readonly byte _pulseCount;
        private readonly int? _elementIndex;

        /// <summary>
        /// The tone parameter is always the first associated parameter handed to the base, followed
        /// by whatever the caller adds; the closures fetch ParameterAccess at each call rather than
        /// capturing it now.
        /// </summary>
        protected CommonToneDemoIndicatorV1(Indicator indicator, ParameterIdentifier toneParameterId, Func<IDigitalParameterAccess, bool> isSineGenEnabledFunc,
            Func<IDigitalParameterAccess, bool> isUniqueToneEnabledFunc, Func<IDigitalParameterAccess, int> toneIndexFunc,
            IEnumerable<ParameterIdentifier?> additionalAssociatedParameters, byte pulseCount = 0, int? elementIndex = null, ICategorizedLogger logger = null)
                : base(indicator, new ParameterIdentifier? [] {toneParameterId}.Concat(additionalAssociatedParameters), logger)
        {
            _toneParameterId = toneParameterId;

            _isSineGenEnabledFunc = () => isSineGenEnabledFunc(ParameterAccess);
            _isUniqueToneEnabledFunc = () => isUniqueToneEnabledFunc(ParameterAccess);
            _toneIndexFunc = () => toneIndexFunc(ParameterAccess);
            _pulseCount = pulseCount;
            _elementIndex = elementIndex;
        }

        /// <summary>
        /// Each of the three settings is read from its own parameter, and those three identifiers
        /// join the associated parameters; with an elementIndex of 2, every read, the tone
        /// included, returns the third element of the list-valued parameter.
        /// </summary>
        public CommonToneDemoIndicatorV1(Indicator indicator, ParameterIdentifier toneParameterId, ParameterIdentifier sineGenerationParameterId,
            ParameterIdentifier uniqueToneParameterId, ParameterIdentifier toneIndexParameterId, byte pulseCount = 0, int? elementIndex = null,
            ICategorizedLogger logger = null)
                : this(indicator, toneParameterId, access => ReadParameterOrSingleElement<bool>(access, sineGenerationParameterId, elementIndex),
                    access => ReadParameterOrSingleElement<bool>(access, uniqueToneParameterId, elementIndex), access => ReadParameterOrSingleElement<int>(access, toneIndexParameterId, elementIndex),
                    new ParameterIdentifier? [] {sineGenerationParameterId, uniqueToneParameterId, toneIndexParameterId}, pulseCount, elementIndex, logger)
        {}

        /// <summary>
        /// Sine generator, unique tone and tone index are fixed values here; only the tone parameter
        /// is read from the device.
        /// </summary>
        public CommonToneDemoIndicatorV1(Indicator indicator, ParameterIdentifier toneParameterId, bool isSineGenEnabled,
            bool isUniqueToneEnabled, byte toneIndex, byte pulseCount = 0, ICategorizedLogger logger = null)
                : this(indicator, toneParameterId, access => isSineGenEnabled, access => isUniqueToneEnabled, access => toneIndex,
                    Enumerable.Empty<ParameterIdentifier?>(), pulseCount, null, logger)
        {}

        /// <summary>
        /// The hooks run in this order because the sine generator value feeds the tone index hook;
        /// their boolean results are ignored and the channel output is discarded. The unique tone
        /// flag bypasses the hooks and always comes from the constructor's reader. The tone index
        /// is cast to byte, so in an unchecked context 257 becomes 1.
        /// </summary>
        protected override DemoIndicatorParametersV1 CreateDemoIndicatorParameters()
        {
            TryGetToneGenMasterEnableValue(ParameterAccess, out var isToneDemoEnabled);
            TryGetToneGenSinewaveEnableValue(ParameterAccess, out var isSineGenEnabled);
            TryGetToneGeneratorToneIndexAndChannel(ParameterAccess, isSineGenEnabled, out var toneIndex, out _);
            return new DemoIndicatorParametersV1(freq => DspChannelMap.DspChannelSet.ChannelIndexForFrequency(freq))
            {
                Tone = ReadParameterOrSingleElement<PRINOZO.Common.ComponentFramework.Data.Tone>(ParameterAccess, _toneParameterId, _elementIndex),
                IsSineGeneratorEnabled = isSineGenEnabled,
                IsUniqueToneIndicatorEnabled = _isUniqueToneEnabledFunc(),
                ToneIndex = (byte)toneIndex,
                PulseCount = _pulseCount,
                IsIndicatorEnabled = isToneDemoEnabled,
                IsToneIndicatorEnabled = true
            };
        }

        // The tone generator reads and settings a derived indicator may take from other parameters (the volume-control
        // indicator reads the sine and noise generators). Here the master enable is on, the sine generator and tone
        // index come from the readers chosen at construction, the channel follows the tone's frequency, and neither
        // the tone index nor the channel can be set.
        protected virtual bool TryGetToneGenMasterEnableValue(IDigitalParameterAccess access, out bool isToneDemoEnabled)
        {
            // The base indicator is always enabled; derived classes may supply a real enable
            // instead.
            isToneDemoEnabled = true;
            return true;
        }

        protected virtual bool TryGetToneGenSinewaveEnableValue(IDigitalParameterAccess access, out bool isSineGenEnabled)
        {
            isSineGenEnabled = _isSineGenEnabledFunc();
            return true;
        }

        protected virtual bool TryGetToneGeneratorToneIndexAndChannel(IDigitalParameterAccess access, bool isSineGenEnabled, out int toneIndex, out int channel)
        {
            // Channel is set to 0 only to fill the out parameter; CreateDemoIndicatorParameters
            // discards it.
            toneIndex = _toneIndexFunc();
            channel = 0;
            return true;
        }

        /// <summary>
        /// False with a zero output tells callers that no maximum tone index is available.
        /// </summary>
        protected virtual bool TryGetMaximumToneIndex(IDigitalParameterAccess access, bool isSinegenEnabled, out int maximumToneIndex)
        {
            maximumToneIndex = 0;
            return false;
        }

        protected virtual bool TrySetToneIndex(IDigitalParameterAccess access, int toneIndex) => false;

        protected virtual bool TryGetMaximumChannel(IDigitalParameterAccess access, out int maximumChannel)
        {
            maximumChannel = 0;
            return false;
        }

        protected virtual bool TrySetChannel(IDigitalParameterAccess access, int channel) => false;

        /// <summary>
        /// A null index reads the parameter as a single value; otherwise the whole list is read and
        /// one element returned, so an index past its end throws.
        /// </summary>
        private static T ReadParameterOrSingleElement<T>(IDigitalParameterAccess parameterAccess, ParameterIdentifier parameterIdentifier, int? elementIndex)
        {
            return elementIndex == null
                ? parameterAccess.ReadValue<T>(parameterIdentifier)
                : parameterAccess.ReadValue<IList<T>>(parameterIdentifier)[elementIndex.Value];
        }
    }

}
