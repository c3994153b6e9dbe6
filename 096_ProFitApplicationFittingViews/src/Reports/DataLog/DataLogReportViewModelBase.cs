/*
 * Base for per-side data log report view models. The constructor fixes the side and its
 * instrument, and SetActive calls the abstract BuildReport on every activation. The protected
 * helpers read the data log service, presets and environment mappings for subclasses to use.
 * _featureEnvironmentMappings starts empty and _dataLog starts null. Until these are filled, the
 * environment helpers return empty results and the enough-data check returns false.
 */
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Fitting.Services.DataLog;
using ProFit.Application.FittingLogicCore;
using ProFit.Application.FittingViews.DataLogging;
using ProFit.Framework.Components;
using ProFit.Framework.Utils;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using ProFitStringEnums;

namespace ProFit.Application.FittingViews.Reports.DataLog
{
    public abstract class DataLogReportViewModelBase : BinauralFittingViewModel
    {
        protected readonly IFittingInstrument _fittingInstrument;
        protected readonly Side _side;
        protected IBasicDataLogService _dataLog = null;
        public string Header
        {
            get
            {
                // Right gets the right-side heading, and every other side value gets the left-side
                // heading.
                return _side == Side.Right ? UITranslator.GetString(ProFitStringKeys.FittingReport_HearingAidIndicators_RightSideHeading) : UITranslator.GetString(ProFitStringKeys.FittingReport_HearingAidIndicators_LeftSideHeading);
            }
        }

        protected IList<IFeatureEnvironmentMapping> _featureEnvironmentMappings = new List<IFeatureEnvironmentMapping>();

        public DataLogReportViewModelBase(IFittingViewModelContext context, Side side)
            : base(context)
        {
            _side = side;
            // The instrument is read once from the base class's Instruments, before any subclass
            // constructor runs, and is not refreshed later.
            _fittingInstrument = this.Instruments[_side];
        }

        protected abstract void BuildReport();

        protected override void SetActive()
        {
            base.SetActive();
            BuildReport();
        }

        protected bool TryGetDataLog(IFittingInstrument fittingInstrument, out IBasicDataLogService dataLog)
        {
            dataLog = null;
            // Returns false for a null instrument, for unsupported data logging or for a null
            // service, and dataLog is null in every false case.
            if (fittingInstrument == null || !fittingInstrument.DataLogSideManager.IsDataLogSupported)
            {
                return false;
            }
            dataLog = fittingInstrument.DataLogSideManager.DataLogService;
            return dataLog != null;
        }

        protected static IDataLogServicePreset GetDataLogMemory(IFittingInstrument fittingInstrument, int? currentPreset = null)
    {
        // The instrument must not be null. Without a preset index the averaged preset is returned;
        // with one, that entry of Presets is returned, for example 2 gives Presets[2]. The result
        // is null when data logging is unsupported.
        if (fittingInstrument.DataLogSideManager.IsDataLogSupported)
        {
            if (!currentPreset.HasValue)
            {
                return fittingInstrument.DataLogSideManager.DataLogService.AverageDataLogServicePreset;
            }
            return fittingInstrument.DataLogSideManager.DataLogService.Presets[currentPreset.Value];
        }
        return null;
    }

    protected bool GetWasEnoughDataMeasuredInMemory(int? currentPreset)
        {
            int? percentageOfTimeInPreset = _dataLog?.GetPercentageOfTimeInPreset(currentPreset);
            if (percentageOfTimeInPreset.HasValue)
            {
                int? percentage = percentageOfTimeInPreset;
                int minimumPercentage = 0;
                // True only for a positive percentage. Example: 0, or a null _dataLog, gives
                // false, while 5 gives true.
                return percentage.GetValueOrDefault() > minimumPercentage && percentage.HasValue;
            }
            return false;
        }

        protected string GetEnvironmentName(int presetIndex)
        {
            return PresetUtils.GetLocalizedCurrentEnvironmentName(_fittingInstrument.VirtualHearingAid, presetIndex);
        }

        protected string GetEnvironmentIndexAndNameString(int presetIndex)
        {
            // The index is shown one-based: preset 0 becomes "1 - " followed by its localized
            // name.
            return string.Format(CultureInfo.InvariantCulture, "{0} - {1}", presetIndex + 1, GetEnvironmentName(presetIndex));
        }

        protected HashSet<DataLoggingEnvironmentType> GetSupportedEnvironmentTypes(IFittingInstrument fittingInstrument)
        {
            HashSet<DataLoggingEnvironmentType> supportedEnvironmentTypes = new HashSet<DataLoggingEnvironmentType>();
            foreach (int fittingPreset in fittingInstrument.VirtualHearingAid.PresetConfiguration.FittingPresets)
            {
                foreach (IFeatureEnvironmentMapping featureEnvironmentMapping in _featureEnvironmentMappings)
                {
                    // The type is read from every mapping for every preset. The set keeps one
                    // entry per type, so a type supported in several presets appears once.
                    DataLoggingEnvironmentType environmentTypeToUse = featureEnvironmentMapping.GetEnvironmentTypeToUse(fittingInstrument);
                    if (featureEnvironmentMapping.IsSupported(fittingInstrument, fittingPreset))
                    {
                        supportedEnvironmentTypes.Add(environmentTypeToUse);
                    }
                }
            }
            return supportedEnvironmentTypes;
        }

        protected EnvironmentPercentages CreateEnvironmentPercentages(IFittingInstrument fittingInstrument, int currentPreset, IEnumerable<DataLoggingEnvironmentType> typesToUse)
        {
            Dictionary<DataLoggingEnvironmentType, bool> environmentsToSum = new Dictionary<DataLoggingEnvironmentType, bool>();
            if (fittingInstrument.VirtualHearingAid != null)
            {
                foreach (IFeatureEnvironmentMapping featureEnvironmentMapping in _featureEnvironmentMappings)
                {
                    DataLoggingEnvironmentType environmentTypeToUse = featureEnvironmentMapping.GetEnvironmentTypeToUse(fittingInstrument);
                    // A type is summed only if it is in typesToUse and not in the summing
                    // exclusion list. Excluded types are still added, with false.
                    bool includeInSum = !DataLoggingViewModel.SummingExcludedEnvironments.Contains(environmentTypeToUse) && typesToUse.Contains(environmentTypeToUse);
                    // Dictionary.Add throws if two mappings give the same environment type, so the
                    // mappings must yield distinct types.
                    environmentsToSum.Add(environmentTypeToUse, includeInSum);
                }
            }
            // The non-nullable preset index always selects that specific preset, never the
            // averaged one. With no virtual hearing aid the dictionary is empty.
            return new EnvironmentPercentages(GetDataLogMemory(fittingInstrument, currentPreset), environmentsToSum);
        }
    }
}
