/*
 * Per-side view model for a hearing aid tier update, built on the generic device update side
 * model. When a side is supported, the constructor loads every marketed configuration in the
 * device's catalog. It keeps only those with the same product profile, style, matrix and circuit
 * configuration, so the remaining options differ mainly by tier. SelectedTier is pushed in by
 * TierUpdateViewModel; it picks one of these configurations and decides whether the side takes
 * part, and change notifications keep the dependent properties in step. After a successful run,
 * OnCompleted records the new configuration so the description can show the new device name.
 */
using System.Collections.Generic;
using System.Linq;
using System.Globalization;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.TeldeLia.Definition.ProductStructures;
using PRINOZO.TeldeLia.DataAccess;
using ProFit.Application.FittingViews.CommonViewModels;
using ProFit.Application.FittingLogicCore;
using ProFit.Framework.Components;
using ProFit.Framework.Utils;
using ProFit.Framework.Preferences.UserPreferencesLogicCore;
using ProFitStringEnums;
using LongRunningProcess = ProFit.Application.FittingLogicCore.LongRunningProcess;
using System.Windows.Shell;

namespace ProFit.Application.FittingViews.DeviceUpdate
{
    public class TierUpdateSideInfoViewModel : DeviceUpdateSideInfoViewModel
    {
        #region Fields

        private Tier _selectedTier;

        #endregion

        #region Static Methods

        /// <summary>
        /// Returns false for any configuration, so through IsTierUpdateSupported only demo units
        /// qualify.
        /// </summary>
        public static bool GetIsTierChangeEnabled(IMarketedHearingAidConfiguration marketedHearingAidConfiguration)
        {
            return false;
        }

        /// <summary>
        /// True only for a non-null configuration that is not a RemoteFittingCrosModel CROS device
        /// and that is either a demo unit or allowed a tier change.
        /// </summary>
        public static bool IsTierUpdateSupported(IMarketedHearingAidConfiguration marketedHearingAidConfiguration, bool isDemoUnit)
        {
            if (marketedHearingAidConfiguration == null) return false;
            return (marketedHearingAidConfiguration.CrosDeviceType != CrosDeviceType.RemoteFittingCrosModel)
                && (isDemoUnit || GetIsTierChangeEnabled(marketedHearingAidConfiguration));
        }

        #endregion

        #region Public Properties

        /// <summary>
        /// Narrows the base check by the tier-update rules above. The constructor relies on this
        /// result to decide whether to load any configurations.
        /// </summary>
        public override bool IsSideSupported
        {
            get
            {
                return base.IsSideSupported && IsTierUpdateSupported(MarketedHearingAidConfiguration, IsDemoUnit);
            }
        }

        /// <summary>
        /// Example: a source tier of HighEnd with HighEnd selected gives false, so a side whose
        /// tier would not change is left out of the update.
        /// </summary>
        public override bool IsSideIncluded
        {
            get
            {
                return base.IsSideIncluded
                    //make sure there is a new tier selected
                    && SelectedTier != null
                    //and the new tier is not the same as the old
                    && SourceTier != SelectedTier;
            }
        }

        public TierUpdateSideInfoViewModel(IFittingInstrument instrument, IFittingViewModelContext context,
            IBeginInvoke beginInvoke, TaskbarItemInfo taskBarItemInfo)
            : base(instrument, context, beginInvoke, taskBarItemInfo)
        {
            // For an unsupported side, AvailableMarketedHearingAidConfigurations stays null, and
            // both SelectedMarketedHearingAidConfiguration and the parent's tier list check for
            // that.
            if (IsSideSupported)
            {
                var mhacs = MarketedHearingAidConfigurationFactory.Common.GetAllMarketingConfigurationsForCatalog(MarketedHearingAidConfiguration.CatalogId, NGDataUtils.RepositoryContainer, null, false, true);

                // Where returns a deferred query, so the filter runs again each time the property
                // is enumerated.
                AvailableMarketedHearingAidConfigurations = mhacs.Where(mhac =>
                    //filter out options for a different ProductProfile
                    mhac.ProductProfile == MarketedHearingAidConfiguration.ProductProfile
                    //filter out options for a different Style (ie: "ITC" shows when our HA is "ITE")
                    && mhac.Style == MarketedHearingAidConfiguration.Style
                    //filter out options for a different Matrix
                    && mhac.Matrix == MarketedHearingAidConfiguration.Matrix
                    && mhac.CircuitConfiguration.Name == MarketedHearingAidConfiguration.CircuitConfiguration.Name
                );
            }
        }

        protected override string DataTrackingUpdateType
        {
            get { return "TierUpgrade"; }
        }

        /// <summary>
        /// Reads SelectedTier.Name, so a tier must already be selected when data tracking asks for
        /// this value.
        /// </summary>
        protected override string DataTrackingTargetTier
        {
            get { return SelectedTier.Name; }
        }

        public IEnumerable<IMarketedHearingAidConfiguration> AvailableMarketedHearingAidConfigurations { get; private set; }

        public Tier SourceTier
        {
            get { return MarketedHearingAidConfiguration?.Tier; }
        }
        public Tier SelectedTier
        {
            get
            {
                return _selectedTier;
            }
            set
            {
                // The three dependent properties are announced again only when the value actually
                // changes, because each of them is computed from SelectedTier.
                if (SetProperty(ref _selectedTier, value, "SelectedTier"))
                {
                    OnPropertyChanged("IsSideIncluded");
                    OnPropertyChanged("DescriptionLines");
                    OnPropertyChanged("SelectedMarketedHearingAidConfiguration");
                }
            }
        }

        public IMarketedHearingAidConfiguration SelectedMarketedHearingAidConfiguration
        {
            get
            {
                IEnumerable<IMarketedHearingAidConfiguration> mhacs = AvailableMarketedHearingAidConfigurations;
                if (mhacs == null)
                {
                    return null;
                }
                // Takes the first filtered configuration whose tier equals the selection, or null
                // when no option has that tier.
                return mhacs.FirstOrDefault(mhac => mhac.Tier == SelectedTier);
            }
        }

        #endregion

        #region Protected Methods

        protected override string GetStatusText()
        {
            switch(State)
            {
                // At the depot stage a lost connection takes precedence over the waiting message;
                // states not listed here fall back to the base text.
                case LongRunningProcess.LongRunningProcessState.InProgressAtNGDepot:
                    return IsDisconnected ? UITranslator.GetString(ProFitStringKeys.LongRunningProcess_DisconnectedFromNGDepot) : UITranslator.GetString(ProFitStringKeys.TierUpdate_Status_WaitingForConfirmation);
                case LongRunningProcess.LongRunningProcessState.InProgressByProFit:
                    return UITranslator.GetString(ProFitStringKeys.TierUpdate_Status_WaitingForConfirmation);
                case LongRunningProcess.LongRunningProcessState.CompletedSuccessfully:
                    return UITranslator.GetString(ProFitStringKeys.TierUpdate_Status_DeviceUpdateSuccessful);
                case LongRunningProcess.LongRunningProcessState.Failed:
                    return UITranslator.GetString(ProFitStringKeys.TierUpdate_Status_DeviceUpdateFailed);
                default:
                    return base.GetStatusText();
            }
        }

        public override IEnumerable<StyledText> DescriptionLines
        {
            get
            {
                var lines = new List<StyledText>();

                // An unsupported side shows no lines at all.
                if (!IsSideSupported)
                {
                    return lines;
                }

                // Italic marks a side that will not be updated; the result line below is always
                // bold.
                FontStyle fontStyle = IsSideIncluded ? FontStyle.Normal : FontStyle.Italic;

                lines.Add(fontStyle, string.Format(CultureInfo.InvariantCulture, UITranslator.GetString(ProFitStringKeys.TierUpdate_SerialNumber), SerialNumber));
                lines.Add(fontStyle, string.Format(CultureInfo.InvariantCulture, UITranslator.GetString(ProFitStringKeys.TierUpdate_SourceDeviceName), DeviceInformationHelper.GetDeviceName(MarketedHearingAidConfiguration, IsDemoUnit, IsScifAllowed)));

                // The third line holds the new device name only for an included side after
                // success. Otherwise a bold single space is added, so a supported side always
                // yields exactly three lines.
                if (IsSideIncluded && State == LongRunningProcess.LongRunningProcessState.CompletedSuccessfully)
                {
                    lines.Add(FontStyle.Bold, string.Format(CultureInfo.InvariantCulture, UITranslator.GetString(ProFitStringKeys.TierUpdate_NewDeviceName), DeviceInformationHelper.GetDeviceName(NewMarketedHearingAidConfiguration, IsDemoUnit, IsScifAllowed)));
                }
                else
                {
                    lines.Add(FontStyle.Bold, " ");
                }

                return lines;
            }
        }

        public IMarketedHearingAidConfiguration NewMarketedHearingAidConfiguration { get; protected set; }
        #endregion

        protected override void OnCompleted()
        {
            base.OnCompleted();
            if (State == LongRunningProcess.LongRunningProcessState.CompletedSuccessfully)
            {
                // Uses the same tier lookup as SelectedMarketedHearingAidConfiguration but fixes
                // the result at completion. It then announces DescriptionLines again so the
                // new-name line appears.
                NewMarketedHearingAidConfiguration = AvailableMarketedHearingAidConfigurations.FirstOrDefault(mhac => mhac.Tier == SelectedTier);
                OnPropertyChanged("DescriptionLines");
            }
        }
    }
}
