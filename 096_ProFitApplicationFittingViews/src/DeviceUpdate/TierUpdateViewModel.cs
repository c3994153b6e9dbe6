/*
 * Drives a tier update for both fitting sides. It creates a TierUpdateSideInfoViewModel for each
 * side, offers the tiers available on every supported side, and forwards the user's choice to each
 * side. The constructor builds the tier options once, as the intersection of the sides' filtered
 * configurations sorted from Flagship down to Economy. It takes a starting selection from the
 * devices' current tiers when they agree. StartProcess gives a DeviceUpdateRunner a callback that
 * turns each side's selected configuration into the key the device is updated to.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Collections.Generic;
using ProFit.Application.FittingLogicCore;
using ProFit.Application.FittingViews.CommonViewModels;
using PRINOZO.TeldeLia.DataAccess;
using ProFit.Application.FittingLogicCore.LongRunningProcess;
using ProFit.Framework.Components;
using PRINOZO.TeldeLia.Definition.ProductStructures;
using System.Linq;
using ProFit.Framework.Utils;
using ProFitStringEnums;
using System.Windows.Shell;

namespace ProFit.Application.FittingViews.DeviceUpdate
{
    public class TierUpdateViewModel : LongRunningProcessViewModel<TierUpdateSideInfoViewModel>
    {
        #region Public Properties
        public override string Caption
        {
            get { return UITranslator.GetString(ProFitStringKeys.TierUpdate_Title); }
        }

        public IEnumerable<SelectableTier> SelectableTiers { get; private set; }

        private Tier _selectedTier;
        public Tier SelectedTier
        {
            get
            {
                return _selectedTier;
            }
            set
            {
                if (SetProperty(ref _selectedTier, value, "SelectedTier"))
                {
                    // Every side receives the same tier, and each side then works out for itself
                    // whether it is included.
                    SideInfo.ForEach(si => si.SelectedTier = value);
                }
            }
        }
        #endregion

        #region ctor
        public TierUpdateViewModel(IFittingViewModelContext context, ICanAccessTaskbar canAccessTaskbar, IBeginInvoke beginInvoke, TaskbarItemInfo taskBarItemInfo)
            : base(context, canAccessTaskbar, beginInvoke, taskBarItemInfo)
        {
            // Both side models must exist before the tier list is built, and the list must exist
            // before the starting selection, because each step reads the one before it.
            SideInfo[FittingSide.Left] = new TierUpdateSideInfoViewModel(LeftFI, context, beginInvoke, taskBarItemInfo);
            SideInfo[FittingSide.Right] = new TierUpdateSideInfoViewModel(RightFI, context, beginInvoke, taskBarItemInfo);

            InitializeSelectableTiers();

            InitializeSelectedTier();
        }
        #endregion

        #region Protected Methods

        protected override ILongRunningProcessRunner StartProcess()
        {
            var deviceUpdateRunner = new DeviceUpdateRunner(Instruments, new TierUpdateFactory(
                s =>
                {
                    var mhac = SideInfo[s].SelectedMarketedHearingAidConfiguration;

                    // The key takes the catalog, marketing line and configuration ids from the
                    // selected configuration but keeps the instrument's own CROS type and hardware
                    // parameter set style. The side is converted with NGConvertUtils.ToPrinozo.
                    return new MarketedHearingAidConfigurationKey(mhac.CatalogId, mhac.MasterMarketingLineId, mhac.HearingAidConfigurationId,
                        SideInfo[s].Instrument.CrosDeviceType, NGConvertUtils.ToPrinozo(s), SideInfo[s].Instrument.
                        MarketedHearingAidController.MarketedHearingAidConfigurationKey.HardwareParameterSetStyle);
                },
                FittingDataManager.CommServices.CommunicationsManager.ProgrammerModel.IsProgrammerWireless
            ));
            deviceUpdateRunner.RunAsync(SideIncluded);
            return deviceUpdateRunner;
        }
        #endregion

        #region Private Methods
        [SuppressMessage("Microsoft.Maintainability", "CA1502:AvoidExcessiveComplexity")]
        private void InitializeSelectableTiers()
        {
            FittingSide trueSide = SideInfo.GetTrueSide(si => si.IsSideSupported);

            var tier2DisplayName = new Dictionary<Tier, string>();

            IEnumerable<Tier> tiersSupported = null;
            // Each visited side contributes its tiers, and from the second side on they are
            // intersected, so a tier survives only if every visited side offers it. For example,
            // {HighEnd, MidLevel} and {MidLevel, LowEnd} leave {MidLevel}.
            SideInfo.ViewFrom(trueSide).ForEach(si =>
                {
                    var mhacs = si.AvailableMarketedHearingAidConfigurations;

                    IEnumerable<Tier> tiers = mhacs?.Select(mhac =>
                        {
                            Tier tier = mhac.Tier;
                            // This runs only when the query is enumerated, and a tier seen more
                            // than once keeps the name from the last configuration read.
                            tier2DisplayName[mhac.Tier] = NGTranslationUtils.MelverexTranslations.GetString(mhac.MarketedProductNameStringKey);
                            return tier;
                        });

                    if (tiersSupported == null)
                    {
                        tiersSupported = tiers;
                    }
                    else
                    {
                        tiersSupported = tiersSupported.Intersect(tiers);
                    }
                });

            // OrderByDescending reads its whole source before yielding, so tier2DisplayName is
            // filled before the final Select looks names up. The result is still a deferred query,
            // rebuilt each time it is enumerated.
            SelectableTiers = tiersSupported == null ? null : tiersSupported.OrderByDescending(tier => ConvertTierToSortableValue(tier)).Select(tier => new SelectableTier() { DisplayName = tier2DisplayName[tier], Tier = tier });

            if(SelectableTiers == null)
            {
                SelectableTiers = new List<SelectableTier>();
            }
        }

        /// <summary>
        /// Preselects a tier only if every tier the pair yields is offered. When both sides are
        /// supported they must share the same tier; otherwise the first tier in the pair is taken.
        /// If no rule applies, SelectedTier stays null.
        /// </summary>
        private void InitializeSelectedTier()
        {
            var currentHacTesrs = new Pair<Tier>(SideInfo[FittingSide.Left].IsSideSupported ? SideInfo[FittingSide.Left].SourceTier : null,
                SideInfo[FittingSide.Right].IsSideSupported ? SideInfo[FittingSide.Right].SourceTier : null);

            bool currentHacTesrsAreSupported = true;
            foreach (var tier in currentHacTesrs)
            {
                if (!SelectableTiers.Any(st => st.Tier == tier))
                {
                    currentHacTesrsAreSupported = false;
                    break;
                }
            }

            if (currentHacTesrsAreSupported)
            {
                if (currentHacTesrs.SupportedSide == FittingSide.Binaural)
                {
                    if (currentHacTesrs[FittingSide.Left] == currentHacTesrs[FittingSide.Right])
                    {
                        SelectedTier = currentHacTesrs[FittingSide.Left];
                    }
                }
                else
                {
                    SelectedTier = currentHacTesrs.FirstOrDefault();
                }
            }
        }

        /// <summary>
        /// Ranks tiers so that OrderByDescending lists Flagship (5) first and Economy (0) last. Any
        /// other tier throws, and this surfaces when SelectableTiers is enumerated.
        /// </summary>
        private static Int32 ConvertTierToSortableValue(Tier tier)
        {
            if (tier == Tier.Flagship)
            {
                return 5;
            }
            if (tier == Tier.HighEnd)
            {
                return 4;
            }
            if (tier == Tier.MidLevel)
            {
                return 3;
            }
            if (tier == Tier.LowEnd)
            {
                return 2;
            }
            if (tier == Tier.EntryLevel)
            {
                return 1;
            }
            if (tier == Tier.Economy)
            {
                return 0;
            }

            throw new ArgumentOutOfRangeException(nameof(tier));
        }
        #endregion
    }
}
