/*
 * Base for demo indicators that serialize the parameters a subclass builds, write and commit them
 * through the parameter access, and then send a play command for the Indicator given at
 * construction. The parameter access, play command, channel map and serializer factory come from
 * NeedsDependency fields that this class never assigns.
 */
#region Using Directives

using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using PRINOZO.Common.ComponentFramework;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Common.Logging;
using PRINOZO.Common.Serialization.Parameters;
using PRINOZO.FCP.FirmwareServices.DspChannels;
using PRINOZO.FCP.Parameters.Interfaces;
using PRINOZO.FCP.Protocols.SSI.Wired.Commands;

#endregion Using Directives

namespace PRINOZO.FCP.FirmwareServices.ToneGeneration.Implementation.Indicators
{
    public abstract class CommonDemoIndicatorV1 : IDemoIndicator
    {
        #region Lifecycle

        protected CommonDemoIndicatorV1(Indicator indicator, IEnumerable<ParameterIdentifier?> associatedParameters, ICategorizedLogger logger = null)
        {
            _indicator = indicator;
            _logger = logger ?? DiscardCategorizedLogger.Common;

            // A null input gives an empty list. Null entries and duplicates are dropped, and the
            // result is built into an array once, so every enumeration sees the same fixed set.
            AssociatedParameters =
                (associatedParameters ?? Enumerable.Empty<ParameterIdentifier?>())
                    .Where(id => id.HasValue)
                    .Select(id => id.Value)
                    .Distinct()
                    .ToArray();
        }

        #endregion Lifecycle

        #region Properties

        /// <summary>
        /// Asks the factory for a serializer on every access instead of caching it.
        /// </summary>
        protected IParameterSerializer<DemoIndicatorParametersV1> Serializer
        {
            get { return _serializationMode.ParameterSerializerFor<DemoIndicatorParametersV1>(); }
        }

        protected IDspChannelDefinition DspChannelMap
        {
            get { return _dspChannelMap; }
        }

        protected IDigitalParameterAccess ParameterAccess
        {
            get { return _parameterAccess; }
        }

        #endregion Properties

        public async Task PlayAsync()
        {
            _logger.Info("Playing tone: {0}", _indicator.ToString());
            var instrumentValues =
                new DigitalInstrumentValues(Serializer.GetParameterValues(CreateDemoIndicatorParameters()));

            ParameterAccess.WriteValues(instrumentValues);

            // The commit is awaited before the play command, so the command goes out only after
            // the commit task completes; if writing or committing throws, nothing is played.
            await ParameterAccess.CommitWritesAsync(true).ConfigureAwait(false);

            _playIndicatorCommand.PlayIndicator(_indicator);
        }

        public IEnumerable<ParameterIdentifier> AssociatedParameters { get; }

        [NeedsDependency]
        private readonly IDigitalParameterAccess _parameterAccess;

        [NeedsDependency]
        private readonly IPlayIndicatorCommand _playIndicatorCommand;

        [NeedsDependency]
        private readonly IDspChannelDefinition _dspChannelMap;

        [NeedsDependency]
        private readonly ParameterSerializerFactory _serializationMode;

        private readonly Indicator _indicator;
        private readonly ICategorizedLogger _logger;

        protected abstract DemoIndicatorParametersV1 CreateDemoIndicatorParameters();
    }
}
