/*
 * Defers every channel table behind its own loader delegate, so nothing is read until a property
 * is first asked for, and that loader then runs at most once. The constructor only wraps each
 * delegate in a Lazy<T>, and the properties read the cached Value on every call. Properties differ
 * in how they treat a loader that yields null. MecoProductChannels throws, and the other list and
 * dictionary properties substitute a fresh empty collection. The two counts, RealTimeDataChannels
 * and the two tinnitus fine-tuning lists return the value as it is.
 */
using System;
using System.Collections.Generic;
using System.IO;
using PRINOZO.TeldeLia.Definition.ProductStructures;

namespace PRINOZO.TeldeLia.DataAccess.SQLite
{
    internal class LazyChannelConfiguration : IChannelConfiguration
    {
        #region - Constructor -

        /// <summary>
        /// No delegate is invoked here, so building this object is cheap and cannot fail on missing
        /// data; a null delegate makes the Lazy&lt;T&gt; constructor throw ArgumentNullException.
        /// Arguments match by position and several share a type (the regular and music fine-tuning
        /// delegates, for example), so swapping two of them still compiles but serves the wrong
        /// data.
        /// </summary>
        public LazyChannelConfiguration(Func<IReadOnlyList<IProductChannel>> getMecoProductChannelsFunc,
            Func<IReadOnlyList<IChannel>> getMecoFirmwareChannelsFunc,
            Func<IReadOnlyList<IProductChannel>> getTinnitusProductChannelsFunc,
            Func<IReadOnlyList<IProductChannel>> getVerifyComfortProductChannelsFunc,
            Func<IReadOnlyList<IFineTuningSubGroupChannel>> getFineTuningSubGroupChannelsFunc,
            Func<IReadOnlyList<IFineTuningGroupChannel>> getFineTuningChannelsFunc,
            Func<IReadOnlyDictionary<QuickFitChannelType, IReadOnlyList<IProductChannel>>> getQuickFitChannelsFunc,
            Func<IReadOnlyList<IFineTuningSubGroupChannel>> getMusicFineTuningSubGroupChannelsFunc,
            Func<IReadOnlyList<IFineTuningGroupChannel>> getMusicFineTuningChannelsFunc,
            Func<IReadOnlyDictionary<MusicQuickFitChannelType, IReadOnlyList<IProductChannel>>> getMusicQuickFitChannelsFunc,
            Func<int> getMecoFirmwareChannelCountFunc,
            Func<int> getTinnitusFirmwareChannelCountFunc,
            Func<IReadOnlyList<IRealTimeDataChannel>> getRealTimeChannelsFunc,
            Func<IReadOnlyList<ITinnitusFineTuningGroupChannel>> getTinnitusFineTuningGroupChannelsFunc,
            Func<IReadOnlyList<ITinnitusFineTuningSubGroupChannel>> getTinnitusFineTuningSubGroupChannelsFunc)
        {

            // The default Lazy<T> mode is thread-safe: concurrent first reads wait for a single
            // call of the delegate. If the delegate throws, that exception is cached and rethrown
            // on every later read of the property.
            _mecoProductChannelsLazy = new Lazy<IReadOnlyList<IProductChannel>>(getMecoProductChannelsFunc);

            _mecoFirmwareChannelsLazy = new Lazy<IReadOnlyList<IChannel>>(getMecoFirmwareChannelsFunc);

            _tinnitusProductChannelsLazy = new Lazy<IReadOnlyList<IProductChannel>>(getTinnitusProductChannelsFunc);
            _verifyComfortProductChannelsLazy = new Lazy<IReadOnlyList<IProductChannel>>(getVerifyComfortProductChannelsFunc);
            _fineTuningSubGroupChannelsLazy = new Lazy<IReadOnlyList<IFineTuningSubGroupChannel>>(getFineTuningSubGroupChannelsFunc);
            _fineTuningChannelsLazy = new Lazy<IReadOnlyList<IFineTuningGroupChannel>>(getFineTuningChannelsFunc);
            _quickFitChannelsLazy = new Lazy<IReadOnlyDictionary<QuickFitChannelType, IReadOnlyList<IProductChannel>>>(getQuickFitChannelsFunc);
            _musicFineTuningSubGroupChannelsLazy = new Lazy<IReadOnlyList<IFineTuningSubGroupChannel>>(getMusicFineTuningSubGroupChannelsFunc);
            _musicFineTuningChannelsLazy = new Lazy<IReadOnlyList<IFineTuningGroupChannel>>(getMusicFineTuningChannelsFunc);
            _musicQuickFitChannelsLazy = new Lazy<IReadOnlyDictionary<MusicQuickFitChannelType, IReadOnlyList<IProductChannel>>>(getMusicQuickFitChannelsFunc);
            _mecoFirmwareChannelCountLazy = new Lazy<int>(getMecoFirmwareChannelCountFunc);
            _tinnitusFirmwareChannelCountLazy = new Lazy<int>(getTinnitusFirmwareChannelCountFunc);
            _realTimeChannelsLazy = new Lazy<IReadOnlyList<IRealTimeDataChannel>>(getRealTimeChannelsFunc);

            _tinnitusFineTuningChannelsLazy = new Lazy<IReadOnlyList<ITinnitusFineTuningGroupChannel>>(getTinnitusFineTuningGroupChannelsFunc);
            _tinnitusFineTuningSubGroupChannelsLazy = new Lazy<IReadOnlyList<ITinnitusFineTuningSubGroupChannel>>(getTinnitusFineTuningSubGroupChannelsFunc);
        }

        #endregion

        #region - Variables -

        /// <summary>
        /// These fields are readonly and never replaced, so each table is loaded once for the life
        /// of this object; getting fresh data needs a new instance.
        /// </summary>
        private readonly Lazy<IReadOnlyList<IProductChannel>> _mecoProductChannelsLazy;
        private readonly Lazy<IReadOnlyList<IChannel>> _mecoFirmwareChannelsLazy;

        private readonly Lazy<IReadOnlyList<IProductChannel>> _tinnitusProductChannelsLazy;
        private readonly Lazy<IReadOnlyList<IProductChannel>> _verifyComfortProductChannelsLazy;
        private readonly Lazy<IReadOnlyList<IFineTuningSubGroupChannel>> _fineTuningSubGroupChannelsLazy;
        private readonly Lazy<IReadOnlyList<IFineTuningGroupChannel>> _fineTuningChannelsLazy;
        private readonly Lazy<IReadOnlyDictionary<QuickFitChannelType, IReadOnlyList<IProductChannel>>> _quickFitChannelsLazy;
        private readonly Lazy<IReadOnlyList<IFineTuningSubGroupChannel>> _musicFineTuningSubGroupChannelsLazy;
        private readonly Lazy<IReadOnlyList<IFineTuningGroupChannel>> _musicFineTuningChannelsLazy;
        private readonly Lazy<IReadOnlyDictionary<MusicQuickFitChannelType, IReadOnlyList<IProductChannel>>> _musicQuickFitChannelsLazy;
        private readonly Lazy<int> _mecoFirmwareChannelCountLazy;
        private readonly Lazy<int> _tinnitusFirmwareChannelCountLazy;
        private readonly Lazy<IReadOnlyList<IRealTimeDataChannel>> _realTimeChannelsLazy;

        private readonly Lazy<IReadOnlyList<ITinnitusFineTuningGroupChannel>> _tinnitusFineTuningChannelsLazy;
        private readonly Lazy<IReadOnlyList<ITinnitusFineTuningSubGroupChannel>> _tinnitusFineTuningSubGroupChannelsLazy;

        #endregion

        #region - MECO -

        public IReadOnlyList<IProductChannel> MecoProductChannels
        {
            get
            {
                // Reading Value twice costs nothing because it is computed once. A null result is
                // cached too, so every later read throws again rather than retrying the load.
                if (_mecoProductChannelsLazy.Value == null) 
                    throw new InvalidDataException("Cannot find MECO Product Channel data");

                return _mecoProductChannelsLazy.Value;
            }
        }
        public IReadOnlyList<IChannel> MecoFirmwareChannels
        {
            // The empty fallback is built on each read and not stored, so two reads after a null
            // load return distinct empty lists, and a caller that casts one and adds to it changes
            // nothing seen elsewhere.
            get { return _mecoFirmwareChannelsLazy.Value ?? new List<IChannel>(); }
        }

        #endregion

        #region - Other -

        public IReadOnlyList<IProductChannel> TinnitusProductChannels
        {
            get { return _tinnitusProductChannelsLazy.Value ?? new List<IProductChannel>(); }
        }

        public IReadOnlyList<IProductChannel> VerifyComfortProductChannels
        {
            get { return _verifyComfortProductChannelsLazy.Value ?? new List<IProductChannel>(); }
        }

        public IReadOnlyList<IFineTuningSubGroupChannel> FineTuningSubGroupChannels
        {
            get { return _fineTuningSubGroupChannelsLazy.Value ?? new List<IFineTuningSubGroupChannel>(); }
        }

        public IReadOnlyList<IFineTuningGroupChannel> FineTuningChannels
        {
            get { return _fineTuningChannelsLazy.Value ?? new List<IFineTuningGroupChannel>(); }
        }

        public IReadOnlyDictionary<QuickFitChannelType, IReadOnlyList<IProductChannel>> QuickFitChannels
        {
            // A null map becomes an empty dictionary, so a lookup by QuickFitChannelType finds
            // nothing instead of failing on the map itself.
            get { return _quickFitChannelsLazy.Value ?? new Dictionary<QuickFitChannelType, IReadOnlyList<IProductChannel>>(); }
        }

        public IReadOnlyList<IFineTuningSubGroupChannel> MusicFineTuningSubGroupChannels
        {
            get { return _musicFineTuningSubGroupChannelsLazy.Value ?? new List<IFineTuningSubGroupChannel>(); }
        }

        public IReadOnlyList<IFineTuningGroupChannel> MusicFineTuningChannels
        {
            get { return _musicFineTuningChannelsLazy.Value ?? new List<IFineTuningGroupChannel>(); }
        }

        public IReadOnlyDictionary<MusicQuickFitChannelType, IReadOnlyList<IProductChannel>> MusicQuickFitChannels
        {
            get { return _musicQuickFitChannelsLazy.Value ?? new Dictionary<MusicQuickFitChannelType, IReadOnlyList<IProductChannel>>(); }
        }

        /// <summary>
        /// Counts come straight from their loaders with no fallback, and nothing here checks them
        /// against MecoFirmwareChannels.Count or any other list.
        /// </summary>
        public int MecoFirmwareChannelCount
        {
            get { return _mecoFirmwareChannelCountLazy.Value; }
        }

        public int TinnitusFirmwareChannelCount
        {
            get { return _tinnitusFirmwareChannelCountLazy.Value; }
        }

        /// <summary>
        /// Unlike the properties above, this one and the two tinnitus fine-tuning lists below do no
        /// null substitution, so callers must be ready for null if the loader can return it.
        /// </summary>
        public IReadOnlyList<IRealTimeDataChannel> RealTimeDataChannels
        {
            get { return _realTimeChannelsLazy.Value; }
        }

        public IReadOnlyList<ITinnitusFineTuningGroupChannel> TinnitusFineTuningChannels
        {
            get { return _tinnitusFineTuningChannelsLazy.Value; }
        }

        public IReadOnlyList<ITinnitusFineTuningSubGroupChannel> TinnitusFineTuningSubGroupChannels
        {
            get { return _tinnitusFineTuningSubGroupChannelsLazy.Value; }
        }
        #endregion
    }
}
