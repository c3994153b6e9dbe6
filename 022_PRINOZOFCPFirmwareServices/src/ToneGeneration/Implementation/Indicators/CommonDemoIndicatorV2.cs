/*
 * Base for demo indicators whose settings live in parameters named EEPROM_Indicator_ followed by
 * the indicator name, a colon and the setting. SetSharedParameters fills the common fields of a
 * DemoIndicatorParametersV2, reading each setting one at a time with a synchronous ReadValue. The
 * play command and serializer factory are protected fields, so subclasses can use them in their
 * PlayAsync.
 */
#region Using Directives

using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using PRINOZO.Common.ComponentFramework;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Common.Logging;
using PRINOZO.Common.Serialization.Parameters;
using PRINOZO.FCP.Parameters.Interfaces;
using PRINOZO.FCP.Protocols.SSI.Wired.Commands;

#endregion Using Directives

namespace PRINOZO.FCP.FirmwareServices.ToneGeneration.Implementation.Indicators
{
    public abstract class CommonDemoIndicatorV2 : IDemoIndicator
    {
        #region Lifecycle

        protected CommonDemoIndicatorV2(string indicatorName, bool isToneIndicator, ICategorizedLogger logger = null)
        {
            // An empty name is rejected like null, both with ArgumentNullException, because every
            // id is built from the name.
            if (string.IsNullOrEmpty(indicatorName))
            {
                throw new ArgumentNullException("indicatorName");
            }

            _indicatorName = indicatorName;
            _isToneIndicator = isToneIndicator;
            _logger = logger ?? DiscardCategorizedLogger.Common;

            // CreateIndicatorParameterId reads _indicatorName, so the name must be stored before
            // these calls.
            _isPreCueEnabledParameterId = CreateIndicatorParameterId("PreCueEnable");
            _isPostCueEnabledParameterId = CreateIndicatorParameterId("PostCueEnable");
            _repeatCountParameterId = CreateIndicatorParameterId("RepeatCount");
            _repeatDelayParameterId = CreateIndicatorParameterId("RepeatDelay");
            _cueLevelToneParameterId = CreateIndicatorParameterId("CueLevelTone");
        }

        #endregion Lifecycle

        #region Properties

        public IEnumerable<ParameterIdentifier> AssociatedParameters
        {
            get
            {
                // Cached on first access. The list holds four ids in this order: post-cue,
                // pre-cue, repeat count and repeat delay, followed by any subclass extras; a null
                // from the override counts as none. Concat is lazy, so the extras sequence is
                // enumerated again each time.
                if (_associatedParameters == null)
                {
                    _associatedParameters =
                        new[] { _isPostCueEnabledParameterId, _isPreCueEnabledParameterId, _repeatCountParameterId, _repeatDelayParameterId }.Concat(
                            GetAdditionalAssociatedParameters() ?? new ParameterIdentifier[0]);
                }

                return _associatedParameters;
            }
        }

        #endregion Properties

        public abstract Task PlayAsync();

        /// <summary>
        /// Builds the id from one string; for the name Low and the parameter RepeatCount it gives
        /// EEPROM_Indicator_Low:RepeatCount.
        /// </summary>
        protected ParameterIdentifier CreateIndicatorParameterId(string parameterName)
        {
            return new ParameterIdentifier("EEPROM_Indicator_" + _indicatorName + ":" + parameterName);
        }

        /// <summary>
        /// Overwrites the shared fields of the given object in place. IsEnabled is always set to
        /// true and IsPlayAsToneEnabled comes from the constructor flag. The other five fields are
        /// read as bool, bool, int, double and MultiTone, each through ParameterAccess, so the
        /// injected access must be set first.
        /// </summary>
        protected void SetSharedParameters(DemoIndicatorParametersV2 demoParameters)
        {
            demoParameters.IsEnabled = true;
            demoParameters.IsPlayAsToneEnabled = _isToneIndicator;
            demoParameters.IsPreCueEnabled = ParameterAccess.ReadValue<bool>(_isPreCueEnabledParameterId);
            demoParameters.IsPostCueEnabled = ParameterAccess.ReadValue<bool>(_isPostCueEnabledParameterId);
            demoParameters.RepeatCount = ParameterAccess.ReadValue<int>(_repeatCountParameterId);
            demoParameters.RepeatDelayInSeconds = ParameterAccess.ReadValue<double>(_repeatDelayParameterId);
            demoParameters.CueLevelTone = ParameterAccess.ReadValue<MultiTone>(_cueLevelToneParameterId);
        }

        protected virtual IEnumerable<ParameterIdentifier> GetAdditionalAssociatedParameters()
        {
            return new ParameterIdentifier[0];
        }

        protected IDigitalParameterAccess ParameterAccess
        {
            get { return _parameterAccess; }
        }

        private readonly bool _isToneIndicator;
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

        [NeedsDependency]
        protected readonly IPlayIndicatorCommand _playIndicatorCommand;

        [NeedsDependency]
        protected readonly ParameterSerializerFactory _serializationMode;

        protected readonly string _indicatorName;
        protected readonly ICategorizedLogger _logger;
    }
}
