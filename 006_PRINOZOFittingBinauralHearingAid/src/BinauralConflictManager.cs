/*
 * Detects and settles differences between a left and a right virtual hearing aid so that both can
 * be fitted as a pair. GetConflicts and GetIndicatorConflicts first run automatic resolvers, which
 * change settings without user input. They then collect the conflicts that remain from the manual
 * resolvers, and ResolveConflicts and ResolveIndicatorsConflicts copy the chosen side's settings
 * onto the other side. The resolvers are created lazily with this manager as their context. They
 * call back into the internal helpers here, which fetch the same adjustment from both aids through
 * a selector delegate, compare positions and copy a master adjustment onto its slave.
 */
namespace PRINOZO.Fitting.Binaural.HearingAid.BinauralConflictResolution
{
    using PRINOZO.Common.ComponentFramework.Data;
    using PRINOZO.Common.Definition.FirmwareStructures;
    using PRINOZO.Common.Extensions.System;
    using PRINOZO.TeldeLia.Definition.ProductStructures;
    using PRINOZO.VirtualFitting.ComponentFramework.Data;
    using PRINOZO.VirtualFitting.Features.Framework.Adjustments;
    using PRINOZO.VirtualFitting.Features.Framework.PositionMaps;
    using PRINOZO.VirtualFitting.Features.Indicators;
    using PRINOZO.VirtualFitting.HearingAid;
    using System;
    using System.Collections.Generic;
    using System.Linq;

    public class BinauralConflictManager : IBinauralConflictManager
    {
        /// <summary>
        /// Both aids are fixed at construction. Helpers pick the master by comparing a Side with
        /// Side.Left, so any other Side value selects RightAid as the master aid.
        /// </summary>
        internal readonly IVirtualHearingAid LeftAid;
        internal readonly IVirtualHearingAid RightAid;
        /// <summary>
        /// Resolver types listed here are dropped from the three lazily built resolver lists by
        /// exact runtime type, so a subclass of an excluded type stays in. The indicator resolvers
        /// are not filtered by it, nor is the advanced-environment-classification resolver that
        /// ResolveIndicatorsConflicts creates directly.
        /// </summary>
        private readonly Type[] _conflictResolveTypesToExclude;

        /// <summary>
        /// Display keys for bool adjustments and for an indicator that is switched off; nameof
        /// makes each constant hold its own name as text.
        /// </summary>
        private const string Enabled = nameof(Enabled);
        private const string Disabled = nameof(Disabled);
        private const string NoIndicator = nameof(NoIndicator);

        /// <summary>
        /// Caches for the lazily created resolver lists. Each stays null until its property is
        /// first read, then holds a filtered array that every later call reuses.
        /// </summary>
        private IEnumerable<IBinauralConflictResolver> _binauralConflictResolvers;
        private IEnumerable<IBinauralAutomaticConflictResolver> _binauralAutomaticConflictResolvers;
        private IEnumerable<IBinauralAutomaticConflictResolver> _binauralAutomaticAfterManualConflictResolvers;
        private IBinauralConflictResolver _indicatorConflictResolver;
        private IEnumerable<IBinauralAutomaticConflictResolver> _indicatorAutomaticConflictResolvers;

        /// <summary>
        /// With params, a call without extra arguments yields an empty array, so nothing is
        /// excluded. An explicit null array must not be passed, because the Contains filter reads
        /// it when a list is first built.
        /// </summary>
        public BinauralConflictManager(IVirtualHearingAid leftAid, IVirtualHearingAid rightAid, params Type[] conflictResolveTypesToExclude)
        {
            this.LeftAid = leftAid.ThrowIfNull(nameof(leftAid));
            this.RightAid = rightAid.ThrowIfNull(nameof(rightAid));
            this._conflictResolveTypesToExclude = conflictResolveTypesToExclude;
        }

        /// <summary>
        /// Manual resolvers, whose conflicts are shown to the user and settled by ResolveConflicts.
        /// Several of these types also appear in an automatic list, and each list builds its own
        /// instance of them.
        /// </summary>
        private IEnumerable<IBinauralConflictResolver> BinauralConflictResolvers
        {
            get
            {
                return this._binauralConflictResolvers ?? (this._binauralConflictResolvers = new IBinauralConflictResolver[]
                {
                    new EnvironmentsBinauralConflictResolver(this),
                    new AccessoriesBinauralConflictResolver(this),
                    new UserControlDirectionConflictResolver(this),
                    new PresetEnabledBinauralConflictResolver(this),
                    new DirectionalityBinauralConflictResolver(this),
                    new AdvancedEnvironmentClassificationConflictResolver(this),
                    new LEAudioAccessoriesBinauralConflictResolver(this)
                }.Where(r => !this._conflictResolveTypesToExclude.Contains(r.GetType())).ToArray());
            }
        }

        /// <summary>
        /// Resolvers run by GetConflicts before any conflicts are collected, so the manual
        /// resolvers inspect the aids only after these have changed them. PresetEnabled sits both
        /// here and in the manual list.
        /// </summary>
        private IEnumerable<IBinauralAutomaticConflictResolver> BinauralAutomaticConflictResolvers
        {
            get
            {
                return this._binauralAutomaticConflictResolvers ?? (this._binauralAutomaticConflictResolvers = new IBinauralAutomaticConflictResolver[]
                {
                    new VolumeControlBinauralConflictResolver(this),
                    new PresetEnabledBinauralConflictResolver(this),
                    new RemoteProgrammingBinauralConflictResolver(this),
                    new FittingConfigurationBinauralConflictResolver(this),
                    new MecoBinauralConflictResolver(this),
                    new TapSensitivityBinauralConflictResolver(this),
                    new AdaptiveTuningBinauralConflictResolver(this),
                    new DamNrBinauralConflictResolver(this),
                    new PowerOnDelayBinauralConflictResolver(this),
                }.Where(r => !this._conflictResolveTypesToExclude.Contains(r.GetType())).ToArray());
            }
        }

        /// <summary>
        /// These run only after the indicator step: from GetIndicatorConflicts when no indicator
        /// conflicts are found, and from ResolveIndicatorsConflicts after the user picks a side.
        /// </summary>
        private IEnumerable<IBinauralAutomaticConflictResolver> BinauralAutomaticAfterManualConflictResolvers
        {
            get
            {
                return this._binauralAutomaticAfterManualConflictResolvers ?? (this._binauralAutomaticAfterManualConflictResolvers = new IBinauralAutomaticConflictResolver[]
                {
                    new EmergencyManagementConflictResolver(this),
                    new UserControlDirectionConflictResolver(this),
                    new AdvancedEnvironmentClassificationConflictResolver(this),
                    new DirectionalityBinauralConflictResolver(this),
                    new ContextualUIBinauralConflictResolver(this),
                    new LEAudioAccessoriesBinauralConflictResolver(this)
                }.Where(r => !this._conflictResolveTypesToExclude.Contains(r.GetType())).ToArray());
            }
        }

        /// <summary>
        /// AutoResolveConflicts runs at once and may change both aids. The returned sequence is
        /// deferred LINQ, so the support check and each resolver's GetConflicts run only when the
        /// caller enumerates it, and again on every enumeration.
        /// </summary>
        public IEnumerable<Conflict> GetConflicts(Side? sideToCopyIntoFirstFitDevice = null)
        {
            this.AutoResolveConflicts(sideToCopyIntoFirstFitDevice);
            return this.BinauralConflictResolvers.Where(x => x.IsConflictResolverSupportedBinaurally()).SelectMany(resolver => resolver.GetConflicts());
        }

        /// <summary>
        /// When a first-fit side is given, resolvers that implement
        /// IBinauralFirstFitSideConflictResolver copy from that side instead of sideChosen. All
        /// other resolvers, and every resolver when the first-fit side is null, copy from
        /// sideChosen. The resolvers run in list order, so a later one sees the aids as the earlier
        /// ones left them.
        /// </summary>
        public void ResolveConflicts(Side sideChosen, Side? sideToCopyIntoFirstFitDevice = null)
        {
            var supportedConflictResolvers = this.BinauralConflictResolvers.Where(x => x.IsConflictResolverSupportedBinaurally());
            foreach (var conflictResolver in supportedConflictResolvers)
            {
                if (sideToCopyIntoFirstFitDevice != null && conflictResolver is IBinauralFirstFitSideConflictResolver firstFitSideResolver)
                {
                    firstFitSideResolver.ResolveFirstFitSideConflicts(sideToCopyIntoFirstFitDevice.Value);
                }
                else
                {
                    conflictResolver.Resolve(sideChosen);
                }
            }
        }

        /// <summary>
        /// Runs each supported automatic resolver in list order and passes the first-fit side
        /// through unchanged, including null.
        /// </summary>
        private void AutoResolveConflicts(Side? sideToCopyIntoFirstFitDevice)
        {
            var supportedAutomaticConflictResolvers = this.BinauralAutomaticConflictResolvers.Where(x => x.IsConflictResolverSupportedBinaurally());
            foreach (var conflictResolver in supportedAutomaticConflictResolvers)
            {
                conflictResolver.ResolveAutomatically(sideToCopyIntoFirstFitDevice);
            }
        }

        /// <summary>
        /// The same loop over the after-manual list; a null side is passed on as it is.
        /// </summary>
        private void AutoResolveConflictsAfterManual(Side? sideToCopyIntoFirstFitDevice)
        {
            var supportedAutomaticConflictResolvers = this.BinauralAutomaticAfterManualConflictResolvers.Where(x => x.IsConflictResolverSupportedBinaurally());
            foreach (var conflictResolver in supportedAutomaticConflictResolvers)
            {
                conflictResolver.ResolveAutomatically(sideToCopyIntoFirstFitDevice);
            }
        }

        /// <summary>
        /// A single indicators resolver, created on first use and never filtered by the excluded
        /// types.
        /// </summary>
        private IBinauralConflictResolver IndicatorConflictResolver
        {
            get
            {
                return this._indicatorConflictResolver ?? (this._indicatorConflictResolver = new IndicatorsBinauralConflictResolver(this));
            }
        }

        /// <summary>
        /// Automatic indicator resolvers. They run only when a first-fit side is known, which
        /// GetIndicatorConflicts checks.
        /// </summary>
        private IEnumerable<IBinauralAutomaticConflictResolver> IndicatorAutomaticConflictResolvers
        {
            get
            {
                return this._indicatorAutomaticConflictResolvers ?? (this._indicatorAutomaticConflictResolvers = new IBinauralAutomaticConflictResolver[]
                {
                    new MemoryIndicatorsStimulusAutomaticConflictResolver(this),
                    new FallManagementIndicatorsPreCueEnabledAutomaticConflictResolver(this),
                });
            }
        }

        /// <summary>
        /// Reads the capability from the left aid only; the right aid's configuration is not
        /// consulted.
        /// </summary>
        internal bool SupportsEarToEarControl => this.LeftAid.HearingAidConfiguration.ConnectivityCapabilities.HasFlag(ConnectivityCapabilities.EarToEarControl);

        /// <summary>
        /// Taken from the left aid only.
        /// </summary>
        internal FirmwarePlatform FirmwarePlatform => this.LeftAid.FirmwareConfigurationVersion.FirmwarePlatform;

        internal bool SupportsE2EPowerOff(FirmwarePlatform firmwarePlatform)
        {
            return false;
        }

        /// <summary>
        /// The indicator automatic resolvers run only when a first-fit side is given, because they
        /// need a concrete master side. Any() enumerates the indicator conflicts once to decide
        /// whether the after-manual resolvers may run now. If none are found, those resolvers run
        /// with the same, possibly null, side. Otherwise they wait for ResolveIndicatorsConflicts.
        /// </summary>
        public IEnumerable<Conflict> GetIndicatorConflicts(Side? sideToCopyIntoFirstFitDevice = null)
        {
            if (sideToCopyIntoFirstFitDevice != null)
            {
                this.AutoResolveIndicatorConflicts(sideToCopyIntoFirstFitDevice.Value);
            }
            // An unsupported indicator resolver yields no conflicts, and that also lets the
            // after-manual step below run.
            IEnumerable<Conflict> conflicts = (this.IndicatorConflictResolver.IsConflictResolverSupportedBinaurally()) ? this.IndicatorConflictResolver.GetConflicts() : Enumerable.Empty<Conflict>();

            if (!conflicts.Any())
            {
                this.AutoResolveConflictsAfterManual(sideToCopyIntoFirstFitDevice);
            }

            return conflicts;
        }

        /// <summary>
        /// Order matters here. Indicators are copied first, then a fresh
        /// advanced-environment-classification resolver settles from the same side, and only then
        /// do the after-manual automatic resolvers run, with sideChosen passed as their first-fit
        /// side.
        /// </summary>
        public void ResolveIndicatorsConflicts(Side sideChosen)
        {
            if (this.IndicatorConflictResolver.IsConflictResolverSupportedBinaurally())
            {
                this.IndicatorConflictResolver.Resolve(sideChosen);
            }

            // Created anew on each call instead of being taken from a cached list, so the
            // excluded-type list does not apply to it.
            var advancedEnvironmentClassificationConflictResolver = new AdvancedEnvironmentClassificationConflictResolver(this);
            if (advancedEnvironmentClassificationConflictResolver.IsConflictResolverSupportedBinaurally())
            {
                advancedEnvironmentClassificationConflictResolver.Resolve(sideChosen);
            }

            this.AutoResolveConflictsAfterManual(sideChosen);
        }

        /// <summary>
        /// masterSide is handed to each supported indicator resolver as its first-fit side.
        /// </summary>
        private void AutoResolveIndicatorConflicts(Side masterSide)
        {
            var supportedAutomaticConflictResolvers = this.IndicatorAutomaticConflictResolvers.Where(x => x.IsConflictResolverSupportedBinaurally());
            foreach (var conflictResolver in supportedAutomaticConflictResolvers)
            {
                conflictResolver.ResolveAutomatically(masterSide);
            }
        }

        /// <summary>
        /// Copies one adjustment from the chosen aid onto the other through UpdateSlaveAdjustment.
        /// The selector is called once per aid. A null result is tolerated because
        /// UpdateSlaveAdjustment does nothing unless both adjustments exist and at least one is
        /// enabled.
        /// </summary>
        internal void SetSlaveVhaAdjustmentPositionToMatchMaster<TPosition>(Side sideChosen, Func<IVirtualHearingAid, IAdjustment<TPosition>> getAdjustmentToAccessFromVha)
        {
            var slaveSide = sideChosen.GetOtherSide();
            var masterAid = sideChosen == Side.Left ? this.LeftAid : this.RightAid;
            var slaveAid = slaveSide == Side.Left ? this.LeftAid : this.RightAid;

            var masterAdjustment = getAdjustmentToAccessFromVha.Invoke(masterAid);
            var slaveAdjustment = getAdjustmentToAccessFromVha.Invoke(slaveAid);
            UpdateSlaveAdjustment(masterAdjustment, slaveAdjustment);
        }

        /// <summary>
        /// The same copy for indicators the caller supplies. Unlike the aid version, it checks both
        /// adjustments for null itself before copying.
        /// </summary>
        internal static void SetSlaveIndicatorAdjustmentPositionToMatchMaster<TPosition>(Side sideChosen, IIndicator leftIndicator, IIndicator rightIndicator, Func<IIndicator, IAdjustment<TPosition>> getAdjustmentToAccessFromIndicator)
        {
            var masterIndicator = sideChosen == Side.Left ? leftIndicator : rightIndicator;
            var slaveIndicator = sideChosen.GetOtherSide() == Side.Left ? leftIndicator : rightIndicator;
            var masterAdjustment = getAdjustmentToAccessFromIndicator.Invoke(masterIndicator);
            var slaveAdjustment = getAdjustmentToAccessFromIndicator.Invoke(slaveIndicator);
            if (masterAdjustment != null && slaveAdjustment != null)
            {
                UpdateSlaveAdjustment(masterAdjustment, slaveAdjustment);
            }
        }

        /// <summary>
        /// Copies each keyed adjustment that is present in both dictionaries from master to slave,
        /// and skips keys that only one side has. The compatibility callback receives the slave
        /// adjustment first and the master second. It runs before the null checks, so it may be
        /// handed null values. Both dictionaries must be non-null.
        /// </summary>
        internal void SetSlaveVhaAdjustmentSetPositionsToMatchMaster<TKey, TPosition>(Side sideChosen, Func<IVirtualHearingAid, IDictionary<TKey, IAdjustment<TPosition>>> getAdjustmentToAccessFromVha, Func<IAdjustment<TPosition>, IAdjustment<TPosition>, bool>? areEnvironmentsCompatible = null)
        {
            var slaveSide = sideChosen.GetOtherSide();
            var masterAid = sideChosen == Side.Left ? this.LeftAid : this.RightAid;
            var slaveAid = slaveSide == Side.Left ? this.LeftAid : this.RightAid;

            var masterAdjustments = getAdjustmentToAccessFromVha.Invoke(masterAid);
            var slaveAdjustments = getAdjustmentToAccessFromVha.Invoke(slaveAid);

            foreach (var key in AggregateKeys(masterAdjustments, slaveAdjustments))
            {
                if (slaveAdjustments.TryGetValue(key, out var slaveAdjustment)
                    && masterAdjustments.TryGetValue(key, out var masterAdjustment)
                    && (areEnvironmentsCompatible == null || areEnvironmentsCompatible.Invoke(slaveAdjustment, masterAdjustment))
                    && slaveAdjustment != null
                    && masterAdjustment != null)
                {
                    UpdateSlaveAdjustment(masterAdjustment, slaveAdjustment);
                }
            }
        }

        /// <summary>
        /// Like the overload above, but the slave gets newPosition unless shouldSyncMasterPosition
        /// accepts the master's current position. In that case the master's own position is copied.
        /// Example: newPosition 3 and master at 5. If the predicate returns true for 5, the slave
        /// is set to 5. If it returns false or is null, the slave is set to 3.
        /// </summary>
        internal void SetSlaveVhaAdjustmentSetPositionsToMatchMaster<TKey, TPosition>(
            Side sideChosen,
            TPosition newPosition,
            Func<IVirtualHearingAid, IDictionary<TKey, IAdjustment<TPosition>>> getAdjustmentToAccessFromVha,
            Func<IAdjustment<TPosition>, IAdjustment<TPosition>, bool> areEnvironmentsCompatible = null,
            Func<TPosition, bool> shouldSyncMasterPosition = null)
        {
            var slaveSide = sideChosen.GetOtherSide();
            var masterAid = sideChosen == Side.Left ? this.LeftAid : this.RightAid;
            var slaveAid = slaveSide == Side.Left ? this.LeftAid : this.RightAid;

            var masterAdjustments = getAdjustmentToAccessFromVha.Invoke(masterAid);
            var slaveAdjustments = getAdjustmentToAccessFromVha.Invoke(slaveAid);

            foreach (var key in AggregateKeys(masterAdjustments, slaveAdjustments))
            {
                if (slaveAdjustments.TryGetValue(key, out var slaveAdjustment)
                    && masterAdjustments.TryGetValue(key, out var masterAdjustment)
                    && (areEnvironmentsCompatible == null || areEnvironmentsCompatible.Invoke(slaveAdjustment, masterAdjustment))
                    && slaveAdjustment != null
                    && masterAdjustment != null)
                {
                    // The slave's Enabled flag is still copied from the master, and the master
                    // adjustment itself is not changed here.
                    var masterPosition = ((shouldSyncMasterPosition != null) && (shouldSyncMasterPosition.Invoke(masterAdjustment.Position))) ? masterAdjustment.Position : newPosition;
                    UpdateSlaveAdjustment(masterAdjustment, slaveAdjustment, masterPosition);
                }
            }
        }

        /// <summary>
        /// Copies the adjustment for each index of the smaller preset collection. The selector may
        /// return null for a preset, and UpdateSlaveAdjustment then does nothing.
        /// </summary>
        internal void SetSlavePresetAdjustmentPositionToMatchMaster<TPosition>(Side sideChosen, Func<int, IVirtualHearingAid, IAdjustment<TPosition>> getAdjustmentToAccessFromVha)
        {
            var slaveSide = sideChosen.GetOtherSide();
            var masterAid = sideChosen == Side.Left ? this.LeftAid : this.RightAid;
            var slaveAid = slaveSide == Side.Left ? this.LeftAid : this.RightAid;

            foreach (var presetIndex in GetPresetIndexesToProcess(this.LeftAid, this.RightAid))
            {
                var masterAdjustment = getAdjustmentToAccessFromVha.Invoke(presetIndex, masterAid);
                var slaveAdjustment = getAdjustmentToAccessFromVha.Invoke(presetIndex, slaveAid);
                UpdateSlaveAdjustment(masterAdjustment, slaveAdjustment);
            }
        }

        /// <summary>
        /// Returns null when either aid lacks the adjustment, when both are disabled, or when the
        /// positions are equal by Equals. The value keys come from the generic GetPositionValue,
        /// which overload resolution picks here because TPosition is unknown at compile time. So
        /// even a bool adjustment shows Position.ToString() rather than Enabled or Disabled.
        /// </summary>
        internal Conflict? GetConflictBetweenTwoAdjustmentPositions<TPosition>(Func<IVirtualHearingAid, IAdjustment<TPosition>> getAdjustmentToAccessFromVha)
        {
            var leftAdjustment = getAdjustmentToAccessFromVha.Invoke(this.LeftAid);
            var rightAdjustment = getAdjustmentToAccessFromVha.Invoke(this.RightAid);
            if (!ValidateAdjustments(leftAdjustment, rightAdjustment))
            {
                return null;
            }

            if (HasConflict(leftAdjustment, rightAdjustment))
            {
                return new Conflict
                {
                    LeftValueStringKey = GetPositionValue(leftAdjustment),
                    RightValueStringKey = GetPositionValue(rightAdjustment)
                };
            }

            return null;
        }

        /// <summary>
        /// Adds one conflict per key present in both sets where both adjustments exist, at least
        /// one is enabled and the positions differ. The compatibility callback is asked last, with
        /// left first and right second, and a false result drops the conflict. AdjustmentKey stores
        /// the key's ToString so callers can tell the entries apart.
        /// </summary>
        internal List<Conflict> GetConflictBetweenTwoAdjustmentPositionSets<TKey, TPosition>(
            Func<IVirtualHearingAid, IDictionary<TKey, IAdjustment<TPosition>>> getAdjustmentToAccessFromVha,
            Func<IAdjustment<TPosition>, IAdjustment<TPosition>, bool> areEnvironmentsCompatible = null)
        {
            var leftAdjustmentsSet = getAdjustmentToAccessFromVha.Invoke(this.LeftAid);
            var rightAdjustmentsSet = getAdjustmentToAccessFromVha.Invoke(this.RightAid);
            var keys = AggregateKeys(leftAdjustmentsSet, rightAdjustmentsSet);
            var conflicts = new List<Conflict>();
            foreach (var key in keys)
            {
                if (leftAdjustmentsSet.TryGetValue(key, out var leftAdjustment)
                    && rightAdjustmentsSet.TryGetValue(key, out var rightAdjustment)
                    && ValidateAdjustments(leftAdjustment, rightAdjustment)
                    && HasConflict(leftAdjustment, rightAdjustment)
                    && (areEnvironmentsCompatible == null || areEnvironmentsCompatible.Invoke(leftAdjustment, rightAdjustment)))
                {
                    conflicts.Add(new Conflict
                    {
                        LeftValueStringKey = GetPositionValue(leftAdjustment),
                        RightValueStringKey = GetPositionValue(rightAdjustment),
                        AdjustmentKey = key.ToString()
                    });
                }
            }

            return conflicts;
        }

        /// <summary>
        /// Treats an on/off adjustment and a value adjustment as one setting. Both pairs must be
        /// valid, and a conflict is reported if either the on/off flags or the values differ. The
        /// overload taking IAdjustment&lt;bool&gt; first is picked as more specific, so a side that
        /// is off shows Disabled and a side that is on shows its value. Example: left on at 4 and
        /// right off at 4 give the keys 4 and Disabled.
        /// </summary>
        internal Conflict? GetConflictBetweenTwoAdjustmentPositionPairs<TPosition>(
            Func<IVirtualHearingAid, IAdjustment<bool>> getAdjustmentEnabledToAccessFromVha,
            Func<IVirtualHearingAid, IAdjustment<TPosition>> getAdjustmentValueToAccessFromVha)
        {
            var leftAdjustmentEnabled = getAdjustmentEnabledToAccessFromVha.Invoke(this.LeftAid);
            var rightAdjustmentEnabled = getAdjustmentEnabledToAccessFromVha.Invoke(this.RightAid);
            if (!ValidateAdjustments(leftAdjustmentEnabled, rightAdjustmentEnabled))
            {
                return null;
            }

            var leftAdjustmentValue = getAdjustmentValueToAccessFromVha.Invoke(this.LeftAid);
            var rightAdjustmentValue = getAdjustmentValueToAccessFromVha.Invoke(this.RightAid);
            if (!ValidateAdjustments(leftAdjustmentValue, rightAdjustmentValue))
            {
                return null;
            }

            if (HasConflict(leftAdjustmentEnabled, rightAdjustmentEnabled) || HasConflict(leftAdjustmentValue, rightAdjustmentValue))
            {
                return new Conflict
                {
                    LeftValueStringKey = GetPositionValue(leftAdjustmentEnabled, leftAdjustmentValue),
                    RightValueStringKey = GetPositionValue(rightAdjustmentEnabled, rightAdjustmentValue)
                };
            }

            return null;
        }

        /// <summary>
        /// One conflict per preset index where both adjustments exist, at least one is enabled and
        /// the positions differ. If the optional callback is given, it receives both adjustments,
        /// both aids and the index, and it must return true for the conflict to be kept.
        /// </summary>
        internal IList<Conflict> GetConflictBetweenTwoPresetAdjustmentPositions<TPosition>(Func<int, IVirtualHearingAid, IAdjustment<TPosition>> getAdjustmentToAccessFromVha, Func<IAdjustment<TPosition>, IAdjustment<TPosition>, IVirtualHearingAid, IVirtualHearingAid, int, bool>? areEnvironmentsCompatible = null)
        {
            var list = new List<Conflict>();

            foreach (var presetIndex in GetPresetIndexesToProcess(this.LeftAid, this.RightAid))
            {
                var leftAdjustment = getAdjustmentToAccessFromVha.Invoke(presetIndex, this.LeftAid);
                var rightAdjustment = getAdjustmentToAccessFromVha.Invoke(presetIndex, this.RightAid);

                if (ValidateAdjustments(leftAdjustment, rightAdjustment)
                    && HasConflict(leftAdjustment, rightAdjustment))
                {
                    if (areEnvironmentsCompatible == null || areEnvironmentsCompatible.Invoke(leftAdjustment, rightAdjustment, this.LeftAid, this.RightAid, presetIndex))
                    {
                        list.Add(new Conflict
                        {
                            LeftValueStringKey = GetPositionValue(leftAdjustment),
                            RightValueStringKey = GetPositionValue(rightAdjustment),
                            PresetIndex = presetIndex
                        });
                    }
                }
            }

            return list;
        }

        /// <summary>
        /// The callback works the other way round from the adjustment ones: a preset's indicators
        /// are examined only when areIndicatorsCompatible is null or returns false, so a true
        /// result skips the pair. The left indicator's IndicatorType becomes the conflict key. The
        /// preset configurations are passed so that ProcessIndicator can also check the Enabled
        /// flag on auto-streaming and mobile presets.
        /// </summary>
        internal IEnumerable<IndicatorConflict> GetConflictBetweenTwoPresetIndicators(Func<int, IVirtualHearingAid, IIndicator> getAdjustmentToAccessFromVha,
            Func<IIndicator, IIndicator, bool>? areIndicatorsCompatible, bool supportsEarToEarControl)
        {
            var list = new List<IndicatorConflict>();

            foreach (var presetIndex in GetPresetIndexesToProcess(this.LeftAid, this.RightAid))
            {
                var leftAdjustment = getAdjustmentToAccessFromVha.Invoke(presetIndex, this.LeftAid);
                var rightAdjustment = getAdjustmentToAccessFromVha.Invoke(presetIndex, this.RightAid);
                if (leftAdjustment != null && rightAdjustment != null)
                {
                    if (areIndicatorsCompatible == null || !areIndicatorsCompatible.Invoke(leftAdjustment, rightAdjustment))
                    {
                        list.AddRange(ProcessIndicator(leftAdjustment, rightAdjustment, leftAdjustment.IndicatorType, supportsEarToEarControl, presetIndex, this.LeftAid.PresetConfiguration, this.RightAid.PresetConfiguration));
                    }
                }
            }

            return list;
        }

        /// <summary>
        /// Compares whole-aid indicator sets keyed by event, and a null set on either side gives an
        /// empty list. No preset index or configuration is passed, so ProcessIndicator never
        /// reports an Enabled conflict from here.
        /// </summary>
        internal IEnumerable<IndicatorConflict> GetConflictBetweenTwoIndicatorSets(Func<IVirtualHearingAid, IDictionary<IndicatorEvent, IIndicator>> getAdjustmentToAccessFromVha, bool supportsEarToEarControl)
        {
            var list = new List<IndicatorConflict>();

            var leftAdjustmentsSet = getAdjustmentToAccessFromVha.Invoke(this.LeftAid);
            var rightAdjustmentsSet = getAdjustmentToAccessFromVha.Invoke(this.RightAid);

            if (leftAdjustmentsSet == null || rightAdjustmentsSet == null)
            {
                return list;
            }

            var keys = AggregateKeys(leftAdjustmentsSet, rightAdjustmentsSet);
            foreach (var key in keys)
            {
                if (leftAdjustmentsSet.TryGetValue(key, out var leftAdjustment) && rightAdjustmentsSet.TryGetValue(key, out var rightAdjustment))
                {
                    list.AddRange(ProcessIndicator(leftAdjustment, rightAdjustment, key, supportsEarToEarControl));
                }
            }

            return list;
        }

        /// <summary>
        /// Hands each preset index, together with the master and slave aids, to resolveConflicts,
        /// which does the actual copying. A custom index list replaces the default smaller preset
        /// collection whenever its supplier is given and returns non-null.
        /// </summary>
        internal void ResolveConflictBetweenTwoPresetAdjustmentPositionsByRules(
            Side sideChosen,
            Action<int, IVirtualHearingAid, IVirtualHearingAid> resolveConflicts,
            Func<IVirtualHearingAid, IVirtualHearingAid, IReadOnlyList<int>>? getPresetCustomIndexesToProcess = null)
        {
            var slaveSide = sideChosen.GetOtherSide();
            var masterAid = sideChosen == Side.Left ? this.LeftAid : this.RightAid;
            var slaveAid = slaveSide == Side.Left ? this.LeftAid : this.RightAid;

            var presetCustomIndexesToProcess = getPresetCustomIndexesToProcess != null ? getPresetCustomIndexesToProcess.Invoke(masterAid, slaveAid) : null;
            var presetIndexesToProcess = presetCustomIndexesToProcess ?? GetPresetIndexesToProcess(this.LeftAid, this.RightAid);
            foreach (var presetIndex in presetIndexesToProcess)
            {
                resolveConflicts.Invoke(presetIndex, masterAid, slaveAid);
            }
        }

        /// <summary>
        /// When the two bool positions differ, the side that is true becomes master, so true wins.
        /// Example: left false and right true give fromSide Right, and the left adjustment becomes
        /// true if its position map contains true. Equal positions or a missing adjustment leave
        /// both aids untouched.
        /// </summary>
        internal void AutoResolveBoolVhaAdjustmentPositionsAsTrue(Func<IVirtualHearingAid, IAdjustment<bool>> getAdjustmentToAccessFromVha)
        {
            var leftAdjustment = getAdjustmentToAccessFromVha.Invoke(this.LeftAid);
            var rightAdjustment = getAdjustmentToAccessFromVha.Invoke(this.RightAid);
            if (leftAdjustment == null || rightAdjustment == null || leftAdjustment.Position == rightAdjustment.Position)
            {
                return;
            }

            var fromSide = leftAdjustment.Position ? Side.Left : Side.Right;
            this.SetSlaveVhaAdjustmentPositionToMatchMaster(fromSide, getAdjustmentToAccessFromVha);
        }

        /// <summary>
        /// getMasterSide decides on each call. Side.None leaves both aids as they are.
        /// </summary>
        internal void AutoResolveVhaAdjustmentPositions(Func<IAdjustment<bool>, IAdjustment<bool>, Side> getMasterSide, Func<IVirtualHearingAid, IAdjustment<bool>> getAdjustmentToAccessFromVha)
        {
            var leftAdjustment = getAdjustmentToAccessFromVha.Invoke(this.LeftAid);
            var rightAdjustment = getAdjustmentToAccessFromVha.Invoke(this.RightAid);
            if (leftAdjustment == null || rightAdjustment == null)
            {
                return;
            }

            var masterSide = getMasterSide.Invoke(leftAdjustment, rightAdjustment);

            if (masterSide != Side.None)
            {
                this.SetSlaveVhaAdjustmentPositionToMatchMaster(masterSide, getAdjustmentToAccessFromVha);
            }
        }

        /// <summary>
        /// Passes the smaller preset collection and both aids straight to the caller's rule, which
        /// does all the comparing and copying; masterSide may be null.
        /// </summary>
        internal void AutoResolveVhaPresetAdjustmentPositionsBySpecialRule(Action<IReadOnlyCollection<int>, IVirtualHearingAid, IVirtualHearingAid, Side?> resolveConflict, Side? masterSide)
        {
            var presetIndexesToProcess = GetPresetIndexesToProcess(this.LeftAid, this.RightAid);
            resolveConflict.Invoke(presetIndexesToProcess, this.LeftAid, this.RightAid, masterSide);
        }

        /// <summary>
        /// Calls the rule only when both aids have the adjustment.
        /// </summary>
        internal void AutoResolveVhaAdjustmentPositionsBySpecialRule<TPosition>(Action<IAdjustment<TPosition>, IAdjustment<TPosition>, Side?> resolveConflict, Func<IVirtualHearingAid, IAdjustment<TPosition>> getAdjustmentToAccessFromVha, Side? masterSide)
        {
            var leftAdjustment = getAdjustmentToAccessFromVha.Invoke(this.LeftAid);
            var rightAdjustment = getAdjustmentToAccessFromVha.Invoke(this.RightAid);
            if (leftAdjustment == null || rightAdjustment == null)
            {
                return;
            }

            resolveConflict.Invoke(leftAdjustment, rightAdjustment, masterSide);
        }

        /// <summary>
        /// The rule runs when at least one aid has the adjustment, so it must handle a null on
        /// either side. It is skipped only when both are missing.
        /// </summary>
        internal void AutoResolveVhaAdjustmentPositionsBySpecialRuleMixedTier<TPosition>(Action<IAdjustment<TPosition>?, IAdjustment<TPosition>?, Side?> resolveConflict, Func<IVirtualHearingAid, IAdjustment<TPosition>> getAdjustmentToAccessFromVha, Side? masterSide)
        {
            var leftAdjustment = getAdjustmentToAccessFromVha.Invoke(this.LeftAid);
            var rightAdjustment = getAdjustmentToAccessFromVha.Invoke(this.RightAid);
            if (leftAdjustment != null || rightAdjustment != null)
            {
                resolveConflict.Invoke(leftAdjustment, rightAdjustment, masterSide);
            }
        }

        /// <summary>
        /// Looks the indicator up by key on each aid through the indicators feature, and does
        /// nothing when either aid lacks it.
        /// </summary>
        internal void AutoResolveIndicatorConflictBySpecialRule(Action<IIndicator, IIndicator, Side> resolveConflicts, Side masterSide, IndicatorKey indicatorKey)
        {
            var leftIndicator = GetIndicatorByKey(this.LeftAid, indicatorKey);
            var rightIndicator = GetIndicatorByKey(this.RightAid, indicatorKey);

            if (leftIndicator == null || rightIndicator == null)
            {
                return;
            }

            resolveConflicts.Invoke(leftIndicator, rightIndicator, masterSide);
        }

        /// <summary>
        /// Per-key form of AutoResolveVhaAdjustmentPositions. For each key that both sets hold with
        /// non-null adjustments, getMasterSide picks Left or Right and that side is copied onto the
        /// other. Any other result leaves the pair alone. Both dictionaries must be non-null.
        /// </summary>
        internal void AutoResolveVhaAdjustmentSetPositions<TKey, TPosition>(Func<IAdjustment<TPosition>, IAdjustment<TPosition>, Side> getMasterSide, Func<IVirtualHearingAid, IDictionary<TKey, IAdjustment<TPosition>>> getAdjustmentToAccessFromVha)
        {
            var rightAdjustments = getAdjustmentToAccessFromVha.Invoke(this.RightAid);
            var leftAdjustments = getAdjustmentToAccessFromVha.Invoke(this.LeftAid);

            var keys = AggregateKeys(rightAdjustments, leftAdjustments);

            foreach (var key in keys)
            {
                if (leftAdjustments.TryGetValue(key, out var leftAdjustment) && rightAdjustments.TryGetValue(key, out var rightAdjustment))
                {
                    if (leftAdjustment == null || rightAdjustment == null)
                    {
                        continue;
                    }

                    var masterSide = getMasterSide.Invoke(leftAdjustment, rightAdjustment);

                    if (masterSide == Side.Left)
                    {
                        UpdateSlaveAdjustment(leftAdjustment, rightAdjustment);
                    }
                    else if (masterSide == Side.Right)
                    {
                        UpdateSlaveAdjustment(rightAdjustment, leftAdjustment);
                    }
                }
            }
        }

        /// <summary>
        /// Applies the true-wins rule per preset: where the two positions differ, whichever side is
        /// true is copied onto the other.
        /// </summary>
        internal void AutoResolveBoolVhaPresetAdjustmentPositionsAsTrue(Func<int, IVirtualHearingAid, IAdjustment<bool>> getAdjustmentToAccessFromVha)
        {
            foreach (var presetIndex in GetPresetIndexesToProcess(this.LeftAid, this.RightAid))
            {
                var leftAdjustment = getAdjustmentToAccessFromVha.Invoke(presetIndex, this.LeftAid);
                var rightAdjustment = getAdjustmentToAccessFromVha.Invoke(presetIndex, this.RightAid);
                if (leftAdjustment == null || rightAdjustment == null || leftAdjustment.Position == rightAdjustment.Position)
                {
                    continue;
                }

                if (leftAdjustment.Position)
                {
                    UpdateSlaveAdjustment(leftAdjustment, rightAdjustment);
                }
                else
                {
                    UpdateSlaveAdjustment(rightAdjustment, leftAdjustment);
                }
            }
        }

        /// <summary>
        /// Switches the adjustment on in each aid independently; nothing is copied between the
        /// sides.
        /// </summary>
        internal void TurnOnBoolAdjustment(Func<IVirtualHearingAid, IAdjustment<bool>> getAdjustmentToAccessFromVha)
        {
            var leftAdjustment = getAdjustmentToAccessFromVha.Invoke(this.LeftAid);
            TurnOnBoolAdjustment(leftAdjustment);

            var rightAdjustment = getAdjustmentToAccessFromVha.Invoke(this.RightAid);
            TurnOnBoolAdjustment(rightAdjustment);
        }

        /// <summary>
        /// Sets true only when the adjustment exists and is enabled and its position map has an
        /// enabled true entry. Unlike UpdateSlaveAdjustment, it never enables a disabled map entry.
        /// </summary>
        private static void TurnOnBoolAdjustment(IAdjustment<bool> adjustment)
        {
            if (adjustment != null && adjustment.Enabled && adjustment.PositionMap.ContainsPosition(true) && adjustment.PositionMap[true].Enabled)
            {
                adjustment.Position = true;
            }
        }

        /// <summary>
        /// A pair is valid when both adjustments exist and at least one is enabled, so a pair where
        /// only one side is enabled is still compared and copied.
        /// </summary>
        private static bool ValidateAdjustments<TPosition>(IAdjustment<TPosition> leftAdjustment, IAdjustment<TPosition> rightAdjustment)
        {
            return leftAdjustment != null && rightAdjustment != null && (rightAdjustment.Enabled || leftAdjustment.Enabled);
        }

        private static string GetPositionValue<TPosition>(IAdjustment<TPosition> adjustment)
        {
            return adjustment.Position.ToString();
        }

        /// <summary>
        /// Uses the first adjustment's value while it is enabled, and otherwise the second's.
        /// </summary>
        private static string GetPositionValue<TFirstPosition, TSecondPosition>(IAdjustment<TFirstPosition> firstAdjustment, IAdjustment<TSecondPosition> secondAdjustment)
        {
            return firstAdjustment.Enabled ? firstAdjustment.Position.ToString() : secondAdjustment.Position.ToString();
        }

        /// <summary>
        /// Picked over the generic overload whenever the argument is statically
        /// IAdjustment&lt;bool&gt;, and gives Enabled or Disabled instead of True or False.
        /// </summary>
        private static string GetPositionValue(IAdjustment<bool> adjustment)
        {
            return adjustment.Position ? Enabled : Disabled;
        }

        /// <summary>
        /// Shows the indicator style while the indicator is on, and NoIndicator when it is off.
        /// </summary>
        private static string GetIndicatorValueForEnabled(IIndicator indicator)
        {
            return (indicator.Enabled.Position) ? GetPositionValue(indicator.IndicatorStyle) : NoIndicator;
        }

        private static string GetPositionValue<TPosition>(IAdjustment<bool> adjustmentEnabled, IAdjustment<TPosition> adjustmentValue)
        {
            return adjustmentEnabled.Position ? GetPositionValue(adjustmentValue) : GetPositionValue(adjustmentEnabled);
        }

        /// <summary>
        /// Positions are compared with the left position's Equals, so for reference-type positions
        /// that type's equality decides what counts as a conflict.
        /// </summary>
        private static bool HasConflict<TPosition>(IAdjustment<TPosition> leftAdjustment, IAdjustment<TPosition> rightAdjustment)
        {
            return (leftAdjustment != null && rightAdjustment != null) && !leftAdjustment.Position.Equals(rightAdjustment.Position);
        }

        /// <summary>
        /// Copies the master's own position. With a null master the default value is passed, but
        /// ValidateAdjustments then rejects the pair, so nothing changes.
        /// </summary>
        private static void UpdateSlaveAdjustment<TPosition>(IAdjustment<TPosition> masterAdjustment, IAdjustment<TPosition> slaveAdjustment)
        {
            UpdateSlaveAdjustment(masterAdjustment, slaveAdjustment, masterAdjustment == null ? default(TPosition) : masterAdjustment.Position);
        }

        /// <summary>
        /// Copies the Enabled flag first, then the position only if the slave's map knows that
        /// position, enabling a disabled map entry before SetPositionEvenIfDisabled. Example:
        /// master enabled at 2, and slave disabled at 1 with map entry 2 disabled. The slave
        /// becomes enabled, entry 2 is enabled and the position becomes 2. If the map lacks 2, only
        /// the Enabled flag changes.
        /// </summary>
        private static void UpdateSlaveAdjustment<TPosition>(IAdjustment<TPosition> masterAdjustment, IAdjustment<TPosition> slaveAdjustment, TPosition newPosition)
        {
            if (ValidateAdjustments(masterAdjustment, slaveAdjustment))
            {
                slaveAdjustment.Enabled = masterAdjustment.Enabled;

                if (slaveAdjustment.PositionMap.ContainsPosition(newPosition))
                {
                    var positionMap = slaveAdjustment.PositionMap[newPosition];
                    if (!positionMap.Enabled)
                    {
                        positionMap.Enabled = true;
                    }

                    slaveAdjustment.SetPositionEvenIfDisabled(newPosition);
                }
            }
        }

        private static IReadOnlyCollection<int> GetPresetIndexesToProcess(IVirtualHearingAid left, IVirtualHearingAid right)
        {
            // in case left has more/less presets than right aid
            var leftPresetIndexes = left.PresetConfiguration.ProductPresets;
            var rightPresetIndexes = right.PresetConfiguration.ProductPresets;

            // Returns the whole preset collection of the aid with fewer presets, and the left one
            // on a tie. Example: left with 4 presets and right with 3 gives the right aid's 3
            // indexes, so the default preset loops never compare the extra left preset.
            return leftPresetIndexes.Count <= rightPresetIndexes.Count ? leftPresetIndexes : rightPresetIndexes;
        }

        /// <summary>
        /// Union of both key sets with duplicates removed. Example: keys {A, B} and {B, C} give A,
        /// B and C once each.
        /// </summary>
        private static List<TKey> AggregateKeys<TKey, TValue>(IDictionary<TKey, TValue> leftAdjustments, IDictionary<TKey, TValue> rightAdjustments)
        {
            var keys = leftAdjustments.Keys.ToList();
            keys.AddRange(rightAdjustments.Keys);
            return keys.Distinct().ToList();
        }

        /// <summary>
        /// Builds at most three conflicts for one indicator pair, checking in a fixed order.
        /// Pre-cue is checked whenever either indicator is on. Style, frequency, phrase and Enabled
        /// are checked only with ear-to-ear control and a valid style pair. A style conflict or a
        /// frequency conflict ends the checks, while a phrase conflict still lets the preset
        /// Enabled check run.
        /// </summary>
        private static IEnumerable<IndicatorConflict> ProcessIndicator(IIndicator leftIndicator, IIndicator rightIndicator, IndicatorEvent key, bool supportsEarToEarControl, int? presetIndex = null, IPresetConfiguration leftPresetConfig = null, IPresetConfiguration rightPresetConfig = null)
        {
            var list = new List<IndicatorConflict>();

            // Two switched-off indicators never conflict, whatever their other settings are.
            if (!leftIndicator.Enabled.Position && !rightIndicator.Enabled.Position)
            {
                return list;
            }

            var leftIndicatorStyle = leftIndicator.IndicatorStyle;
            var rightIndicatorStyle = rightIndicator.IndicatorStyle;
            var leftIndicatorFrequency = leftIndicator.Frequency;
            var rightIndicatorFrequency = rightIndicator.Frequency;
            var leftPhrase = leftIndicator.IndicatorPhrase;
            var rightPhrase = rightIndicator.IndicatorPhrase;

            var leftPrecue = leftIndicator.PreCueEnabled;
            var rightPrecue = rightIndicator.PreCueEnabled;
            if (ValidateAdjustments(leftPrecue, rightPrecue)
                && HasConflict(leftPrecue, rightPrecue))
            {
                list.Add(new IndicatorConflict
                {
                    LeftValueStringKey = GetPositionValue(leftPrecue),
                    RightValueStringKey = GetPositionValue(rightPrecue),
                    PresetIndex = presetIndex,
                    AdjustmentName = AdjustmentName.IndicatorPreCueEnabled,
                    IndicatorKey = key
                });
            }

            // Without ear-to-ear control, only the pre-cue conflict can be reported.
            if (!supportsEarToEarControl)
            {
                return list;
            }

            var isFrequencyAdjustmentAvailable = ValidateAdjustments(leftIndicatorFrequency, rightIndicatorFrequency);
            var isPhraseAdjustmentAvailable = ValidateAdjustments(leftPhrase, rightPhrase);
            if (!ValidateAdjustments(leftIndicatorStyle, rightIndicatorStyle))
            {
                return list;
            }

            // Two different styles that are both pure tones do not count as a style conflict; they
            // fall through to the frequency and phrase checks.
            if (HasConflict(leftIndicatorStyle, rightIndicatorStyle))
            {
                if (!leftIndicatorStyle.Position.IsPureTone || !rightIndicatorStyle.Position.IsPureTone)
                {
                    // When frequency and phrase are both valid, the keys come from the frequency,
                    // or from the phrase when the frequency is disabled, rather than from the
                    // style itself.
                    if (isFrequencyAdjustmentAvailable && isPhraseAdjustmentAvailable)
                    {
                        list.Add(new IndicatorConflict
                        {
                            LeftValueStringKey = GetPositionValue(leftIndicatorFrequency, leftPhrase),
                            RightValueStringKey = GetPositionValue(rightIndicatorFrequency, rightPhrase),
                            PresetIndex = presetIndex,
                            AdjustmentName = AdjustmentName.IndicatorStyle,
                            IndicatorKey = key
                        });
                    }
                    else
                    {
                        list.Add(new IndicatorConflict
                        {
                            LeftValueStringKey = GetPositionValue(leftIndicatorStyle),
                            RightValueStringKey = GetPositionValue(rightIndicatorStyle),
                            PresetIndex = presetIndex,
                            AdjustmentName = AdjustmentName.IndicatorStyle,
                            IndicatorKey = key
                        });
                    }

                    return list;
                }
            }

            if (isFrequencyAdjustmentAvailable && HasConflict(leftIndicatorFrequency, rightIndicatorFrequency))
            {
                list.Add(new IndicatorConflict
                {
                    LeftValueStringKey = GetPositionValue(leftIndicatorFrequency),
                    RightValueStringKey = GetPositionValue(rightIndicatorFrequency),
                    PresetIndex = presetIndex,
                    AdjustmentName = AdjustmentName.IndicatorFrequency,
                    IndicatorKey = key
                });

                return list;
            }

            if (isPhraseAdjustmentAvailable && HasConflict(leftPhrase, rightPhrase))
            {
                list.Add(new IndicatorConflict
                {
                    LeftValueStringKey = GetPositionValue(leftPhrase),
                    RightValueStringKey = GetPositionValue(rightPhrase),
                    PresetIndex = presetIndex,
                    AdjustmentName = AdjustmentName.IndicatorPhrase,
                    IndicatorKey = key
                });
            }

            // Enabled flags are compared only for presets that are auto-streaming in both aids or
            // mobile in both. Pairs that are both off have already returned, so a conflict here
            // means one side is on and the other off.
            if (presetIndex != null && leftPresetConfig != null && rightPresetConfig != null)
            {
                var presetIndexValue = presetIndex.Value;
                var isAutoStreamingPreset = IsAutoStreamingPreset(leftPresetConfig, presetIndexValue) &&
                                        IsAutoStreamingPreset(rightPresetConfig, presetIndexValue);
                var isMobilePreset = IsMobilePreset(leftPresetConfig, presetIndexValue) &&
                                        IsMobilePreset(rightPresetConfig, presetIndexValue);

                if ((isAutoStreamingPreset || isMobilePreset) && HasConflict(leftIndicator.Enabled, rightIndicator.Enabled))
                {
                    list.Add(new IndicatorConflict
                    {
                        LeftValueStringKey = GetIndicatorValueForEnabled(leftIndicator),
                        RightValueStringKey = GetIndicatorValueForEnabled(rightIndicator),
                        PresetIndex = presetIndex,
                        AdjustmentName = AdjustmentName.IndicatorEnabled,
                        IndicatorKey = key
                    });
                }
            }

            return list;
        }

        /// <summary>
        /// A missing list counts as not containing the index.
        /// </summary>
        private static bool IsAutoStreamingPreset(IPresetConfiguration presetConfig, int presetIndex)
        {
            return presetConfig.AutoStreamingPresets?.Contains(presetIndex) == true;
        }

        /// <summary>
        /// A missing list counts as not containing the index.
        /// </summary>
        private static bool IsMobilePreset(IPresetConfiguration presetConfig, int presetIndex)
        {
            return presetConfig.MobilePresets?.Contains(presetIndex) == true;
        }

        private static IIndicator? GetIndicatorByKey(IVirtualHearingAid aid, IndicatorKey key)
        {
            // When preset index is null the indicators will be taken from feature directly
            // However there are still preset available for Tinnitus etc, means if we change something on feature directly
            // the corresponding indicator from preset will be out of date
            // Nevertheless trying to do much more complicated, for the moment to work properly indicators must be updated using themself, not the feature
            var feature = aid.GetComponent<IIndicatorsFeature>();
            // With a preset index, the indicators come from that feature preset, and otherwise
            // from the feature itself. An aid without the indicators feature, or without the
            // requested type, yields null.
            var indicators = key.PresetIndex != null ? feature?.FeaturePresets[key.PresetIndex.Value].Indicators : feature?.Indicators;

            if (indicators == null || !indicators.ContainsKey(key.IndicatorType))
            {
                return null;
            }

            return indicators[key.IndicatorType];
        }
    }
}
