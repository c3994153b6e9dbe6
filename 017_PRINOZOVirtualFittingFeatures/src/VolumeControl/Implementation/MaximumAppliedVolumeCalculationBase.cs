/*
 * Calculates a maximum applied volume level for each firmware channel and writes the whole set
 * through a parameter value provider. Once dependencies are resolved, a derived class first
 * assigns the all-gains adjustments, and each one then updates its own channel when it moves.
 * After that, changes to the dynamic reserve gain recompute all channels unless the current
 * environment is a disabled one. Results are kept in a 24-slot buffer indexed by firmware channel,
 * and a copy of that buffer is written after every update. A dynamic reserve gain of 0 resets
 * every slot to the default level.
 */
using PRINOZO.Common.Extensions.System;
using PRINOZO.Common.Logging;
using PRINOZO.TeldeLia.Definition.ProductStructures;
using PRINOZO.VirtualFitting.ComponentFramework.Data;
using PRINOZO.VirtualFitting.Features.Framework.Adjustments;
using PRINOZO.VirtualFitting.Features.Framework.ParameterValueProviders;
using PRINOZO.VirtualFitting.Features.Framework.PositionMaps;
using PRINOZO.VirtualFitting.Features.Meco;
using System;
using System.Collections.Generic;
using System.Linq;

namespace PRINOZO.VirtualFitting.Features.VolumeControl.Implementation
{
    public abstract class MaximumAppliedVolumeCalculationBase : PRINOZO.Common.ComponentFramework.IDependencyResolutionListener
    {
        /// <summary>
        /// This calculation assumes gain if between 0 and 20.
        /// When gain is at 10, the output is unchanged whether all-gains are in 1dB or 2dB steps.
        /// So if none of the channels are turned up at all, the max applied volume level is 10 for every channel.
        /// </summary>
        public const int DefaultChannelMaxAppliedLevel = 10;


        /// <summary>
        /// Marked NeedsDependency and never assigned in the constructor, so it is null until
        /// dependency resolution supplies it.
        /// </summary>
        [Common.ComponentFramework.NeedsDependency]
        private readonly IDynamicReserveGainAccess _dynamicReserveGainAccess;

        private readonly Common.Logging.ICategorizedLogger _categorizedLogger;


        private readonly IReadOnlyList<IProductChannel> _mecoProductChannels;
        private readonly IParameterValueProvider<IReadOnlyList<double>> _channelMaxAppliedVolumeLevel;
        /// <summary>
        /// Maps each all-gains adjustment to its position in the list, so an event handler can find
        /// which product channel it belongs to.
        /// </summary>
        private Dictionary<IAdjustment<int>, int> _allGainsIndexes;
        private IReadOnlyList<IAdjustment<int>> _allGainsAdjustments;

        /// <summary>
        /// Starts with 24 zeros; firmware channel indexes from the product channels are written
        /// into it, so each one must be below 24.
        /// </summary>
        private readonly List<double> _channelMaxAppliedVolumeLevelParameterValues =
            Enumerable.ToList<double>(new double[24]);

        /// <summary>
        /// The parameter value provider is requested with Read permission for the given identifier;
        /// a null logger, channel list or factory throws.
        /// </summary>
        public MaximumAppliedVolumeCalculationBase(
            IParameterValueProviderFactory parameterValueProviderFactory,
            IReadOnlyList<IProductChannel> mecoProductChannels,
            PRINOZO.Common.ComponentFramework.Data.ParameterIdentifier maxAppliedVolumeLevelParameterIdentifier,
            Common.Logging.Logger logger
        )
        {

            _categorizedLogger = logger.ThrowIfNull(nameof(logger)).BindCategory();
            _mecoProductChannels = mecoProductChannels.ThrowIfNull(nameof(mecoProductChannels));

            _channelMaxAppliedVolumeLevel = parameterValueProviderFactory.ThrowIfNull(nameof(parameterValueProviderFactory))
                .CreateParameterValueProvider<IReadOnlyList<double>>(
                    maxAppliedVolumeLevelParameterIdentifier,
                    ParameterPermission.Read
                );
        }
        
        /// <summary>
        /// Derived classes assign AllGainsAdjustments and hook any other events here.
        /// </summary>
        protected abstract void SetUpDependencies();

        /// <summary>
        /// SetUpDependencies runs first, so the all-gains adjustments exist before the dynamic
        /// reserve gain handler can use them.
        /// </summary>
        public void OnDependenciesResolved()
        {
            SetUpDependencies();
            _dynamicReserveGainAccess.DynamicReserveGain.PositionChanged +=
                OnDynamicReserveGainPositionChanged;
        }


        /// <summary>
        /// Assigning this builds the index map and wires per-adjustment handlers.
        /// </summary>
        protected IReadOnlyList<IAdjustment<int>> AllGainsAdjustments
        {
            get => _allGainsAdjustments;
            set
            {
                _allGainsAdjustments = value;
                OnAllGainsSet();
            }
        }


        private void OnAllGainsSet()
        {
            // Only the first assignment builds the map and subscribes; later assignments replace
            // the list but keep the map and handlers from the first one. Add throws if the same
            // adjustment appears twice.
            if (_allGainsIndexes == null)
            {
                _allGainsIndexes = new Dictionary<IAdjustment<int>, int>();

                for (int i = 0; i < AllGainsAdjustments.Count; i++)
                {
                    IAdjustment<int> allGainsAdjustment = AllGainsAdjustments[i];
                    _allGainsIndexes.Add(allGainsAdjustment, i);

                    // Each handler recomputes just its own channel and passes the event args on,
                    // so the new position is used.
                    allGainsAdjustment.PositionChanged += (sender, args) =>
                    {
                        var index = _allGainsIndexes[allGainsAdjustment];
                        SetMaxAppliedVolumeLevelForOneChannel(index, args);
                    };
                }
            }
        }

        private void OnDynamicReserveGainPositionChanged(object sender,
            PositionChangedEventArgs<int> e)
        {
            // Throws when there is no current environment; in the preset subclass this happens
            // when no environments feature is present.
            if (CurrentEnvironment == null)
            {
                throw new InvalidOperationException(
                    "Setting channel max applied volume level requires non-null MecoControls GetCurrentEnvironment.");
            }

            // Don't reset for disabled environment, this is the only environment that can disable within one preset.
            // Switch to an enabled environment if we currently have a disabled one.
            if (!CurrentEnvironment.IsDisabledEnvironment)
            {
                SetChannelMaxAppliedVolumeLevel();
            }
        }
        
        /// <summary>
        /// Sets every slot, including those no product channel uses, to the default level and
        /// writes the buffer.
        /// </summary>
        protected void SetDefaultChannelMaxAppliedVolumeLevel()
        {
            for (int i = 0; i < _channelMaxAppliedVolumeLevelParameterValues.Count; i++)
            {
                _channelMaxAppliedVolumeLevelParameterValues[i] = DefaultChannelMaxAppliedLevel;
            }

            SetChannelMaxAppliedVolumeLevelParameterValues();
        }
        
        protected void SetChannelMaxAppliedVolumeLevel()
        {
            // A reserve gain position of 0 gives default levels, and no per-channel calculation
            // runs.
            if (_dynamicReserveGainAccess.DynamicReserveGain.Position == 0)
            {
                SetDefaultChannelMaxAppliedVolumeLevel();
                return;
            }

            // Only the firmware slots of known product channels change; other slots keep their
            // earlier values.
            foreach (var productChannel in _mecoProductChannels)
            {
                PopulateChannelMaxAppliedVolumeLevelForOneMecoProductChannel(productChannel);
            }

            SetChannelMaxAppliedVolumeLevelParameterValues();
        }

        protected abstract EnvironmentName CurrentEnvironment { get; }

        private void SetChannelMaxAppliedVolumeLevelParameterValues()
        {
            // A new list is written each time, so later changes to the buffer do not touch the
            // value already passed to the provider.
            _channelMaxAppliedVolumeLevel.ParameterValue = new List<double>(_channelMaxAppliedVolumeLevelParameterValues);
        }


        /// <summary>
        /// The index is the adjustment's position in the all-gains list and is used as a position
        /// in the product channel list, so both lists must be in the same order.
        /// </summary>
        private void SetMaxAppliedVolumeLevelForOneChannel(int productChannelIndex,
            PositionChangedEventArgs<int> positionChangedEventArgs = null)
        {
            _categorizedLogger.Debug($"All gain updating max applied volume level for product channel {productChannelIndex}");
            var productChannel = _mecoProductChannels[productChannelIndex];
            PopulateChannelMaxAppliedVolumeLevelForOneMecoProductChannel(productChannel,
                positionChangedEventArgs);
            SetChannelMaxAppliedVolumeLevelParameterValues();
        }


        private void PopulateChannelMaxAppliedVolumeLevelForOneMecoProductChannel(IProductChannel productChannel,
            PositionChangedEventArgs<int> positionChangedEventArgs = null)
        {
            // Throws if the dependency has not been resolved or it has no dynamic reserve gain
            // adjustment.
            if (_dynamicReserveGainAccess?.DynamicReserveGain == null)
            {
                throw new InvalidOperationException(
                    "Setting channel max applied volume level requires non-null dynamic reserve gain adjustment.");
            }

            var dynamicReserveGainPosition = _dynamicReserveGainAccess.DynamicReserveGain.Position;
            // The product channel's Index selects its all-gains adjustment, so it must be within
            // the all-gains list.
            var allGainsAdjustment = AllGainsAdjustments[productChannel.Index];
            
            // Prefers the new position from a change event; without an event, the adjustment's
            // current position is used.
            var allGainsPosition = positionChangedEventArgs?.NewPosition ?? allGainsAdjustment.Position;
            int numberOfMaxPositionJumpsBetweenCurrentAndMax =
                allGainsAdjustment.PositionMap.FindMaxEnabledPosition() - allGainsPosition;

            // This is the offset from Agc controls maximum applied level of 10, assuming we are targeting fullOnBaseline
            int additive =
                dynamicReserveGainPosition < numberOfMaxPositionJumpsBetweenCurrentAndMax * (int)GetDecibelsPerAllGainsPosition(allGainsAdjustment) // Reserve gain is less than the difference
                ? dynamicReserveGainPosition
                : numberOfMaxPositionJumpsBetweenCurrentAndMax * (int)GetDecibelsPerAllGainsPosition(allGainsAdjustment);

            // The additive is the smaller of the reserve gain position and the headroom in dB,
            // with ties taking the headroom. Example: reserve 4, max enabled position 15, current
            // 12, 2 dB per position gives a headroom of 3 × 2 = 6, so the additive is 4 and the
            // level is 14. The dB step is truncated to an int before multiplying.
            int calculatedValue = DefaultChannelMaxAppliedLevel + additive;

            // Applied to all firmware channels due to DataModel2 linkages
            foreach (var maxAppliedLevelIndex in productChannel.FirmwareChannelIndexes)
                _channelMaxAppliedVolumeLevelParameterValues[maxAppliedLevelIndex] = calculatedValue;
        }
        
        /// <summary>
        /// Gets the position map DecibelsPerPosition where this class assumes gain per position is 2 dB per positions.
        /// </summary>
        private static double GetDecibelsPerAllGainsPosition(IAdjustment<int> allGainsAdjustment)
        {
            // Needs at least two ordered position items and reads the first parameter value of
            // each.
            double minAllGainsdB = (double)allGainsAdjustment.PositionMap.OrderedPositionItems[0].ParameterValues.First();
            var minAllGainsPosition = (double)allGainsAdjustment.PositionMap.OrderedPositionItems[1].ParameterValues.First();
            // The step is the second value minus the first, for example -4 and -2 give 2; this
            // assumes equal spacing across the whole map.
            var decibelsPerPositionForAllGains = minAllGainsPosition - minAllGainsdB;
            return decibelsPerPositionForAllGains;
        }
    }
}
