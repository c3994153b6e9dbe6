using ProFit.Application.FittingLogicCore;
using ProFit.Framework.Components;
using PRINOZO.Common.ComponentFramework;
using PRINOZO.Common.Extensions.System;
using PRINOZO.Fitting.Services.DataLog;
using PRINOZO.Fitting.Services.DataLog.Implementation.PresetData;
using Zenrovio.Shared.Framework.MVVM;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;

namespace ProFit.Application.FittingViews.DataLogging
{
    /// <summary>
    /// Base for a volume-control progress bar. T is a sequence of steps, and each step is StepSize
    /// dB wide, which is used for the tooltip and the selection-range text.
    /// </summary>
    public abstract class ProgressBarViewModel<T, T1> : BaseNotifyPropertyChanged, IProgressBarViewModel
        where T : IEnumerable<T1>
    {
        /// <summary>
        /// The step size of the steps in dB,
        /// used for the description of the size of the gain reserve
        /// </summary>
        protected abstract int StepSize { get; }

        protected readonly IFittingInstrument FittingInstrument;

        protected ProgressBarViewModel(IFittingInstrument fittingInstrument)
        {
            // Throws during construction if the instrument has no virtual hearing aid. This
            // happens before any field is assigned.
            fittingInstrument.VirtualHearingAid.ThrowIfNull("VirtualHearingAid");

            FittingInstrument = fittingInstrument;
            IsTooltipApplicable = true; // true by default

            Side = fittingInstrument.Side.ToFittingSide();
        }

        protected abstract T GetReserveSteps();

        protected abstract T GetAttenuationSteps();

        protected int? CurrentPresetIndex { get; private set; }

        public void Refresh(int? presetIndex)
        {
            //if null then it is the average preset
            IDataLogServicePreset dataLogPreset = presetIndex.HasValue
                ? FittingInstrument.DataLogSideManager.DataLogService.BasePresets[presetIndex.Value]
                : FittingInstrument.DataLogSideManager.DataLogService.AverageDataLogServicePreset;

            // A null index selects the average over all presets; any other value must be a valid
            // index into BasePresets.
            Refresh(dataLogPreset);
        }

        public void Refresh(IDataLogServicePreset dataLogPreset)
        {
            // The all-preset average has no index of its own, so it is stored as null, consistent
            // with Refresh(int?).
            CurrentPresetIndex = dataLogPreset is AllPresetAverageVolumeControlPositionDataLogServicePreset ? (int?)null : dataLogPreset.PresetIndex;

            T reserveSteps = this.GetReserveSteps();
            this.MinimumSetting = 0;
            T attenuationSteps = this.GetAttenuationSteps();
            
            // When attenuation steps exist, the programmed position sits after all of them, with
            // the reserve steps above it. For example, 4 attenuation and 3 reserve steps give
            // Programmed 4 and Maximum 6.
            if (attenuationSteps != null) // vc2
            {
                int attenuationCount = attenuationSteps.Count();
                this.ProgrammedSetting = attenuationCount;
                this.MaximumSetting = ((reserveSteps != null ? reserveSteps.Count() : 0) - 1) + attenuationCount ;
            }
            else
            {
                // Without attenuation steps, the programmed position is the last reserve index and
                // the range doubles it. For example, 5 reserve steps give Programmed 4 and Maximum
                // 8.
                this.ProgrammedSetting = this.GetProgrammedSettingFromReserveGainSteps(reserveSteps);
                this.MaximumSetting = this.GetMaximumSettingFromReserveGainSteps(reserveSteps);
            }

            // Clamping covers empty or null reserve steps, where the counts yield -1 or -2.
            this.ProgrammedSetting = Math.Max(0, this.ProgrammedSetting);
            this.MaximumSetting = Math.Max(0, this.MaximumSetting);

            // Starts at 1, so a MaximumSetting of 0 produces an empty list.
            this.Steps = Enumerable.Range(1, this.MaximumSetting).ToList();

            // Runs before the selection text is built, because subclasses may set the values that
            // SelectionRange reads here.
            RefreshAdditionalData(dataLogPreset, reserveSteps, attenuationSteps);

            // update the text field based on the variables set above
            FormattedSelectionRange = String.Format(CultureInfo.CurrentCulture, UITranslator.GetString(ProFitStringEnums.ProFitStringKeys.DLP_SelectionRange_Text), SelectionRange);

            // Call OnPropertyChanged with an empty string to update all
            // properties that are bound to this instance
            OnPropertyChanged("");
        }

        //VC2-5870 : Property to indicate whether tooltip is applicable or not.
        protected bool IsTooltipApplicable { get; set; }

        /// <summary>
        /// Uses the reserveSteps and attenuationSteps to refresh additional data.
        /// </summary>
        /// <param name="reserveSteps"></param>
        /// <param name="attenuationSteps"></param>
        protected virtual void RefreshAdditionalData(IDataLogServicePreset dataLogPreset, T reserveSteps, T attenuationSteps)
        {
            
        }

        /// <summary>
        /// Null or empty reserve steps give -1. Refresh later clamps this to 0.
        /// </summary>
        protected virtual int GetProgrammedSettingFromReserveGainSteps(T reserveSteps)
        {
            return (reserveSteps != null ? reserveSteps.Count() : 0) - 1;
        }

        protected virtual int GetMaximumSettingFromReserveGainSteps(T reserveSteps)
        {
            // gets twice the gain reserve as the maximum setting
            return this.GetProgrammedSettingFromReserveGainSteps(reserveSteps) * 2;
        }
        public string ToolTip
        {
            get
            {
                if (IsTooltipApplicable == false)
                {
                    return null;
                }
                // A positive value means the average position is above the programmed one; the
                // tooltip formats the absolute value in dB. For example, Average 6, Programmed 4
                // and StepSize 2 give 4.
                int diff = (this.AverageStep - this.ProgrammedSetting) * this.StepSize;
                string resultStr = GetToolTipStringFromDiff(diff);

                return string.IsNullOrWhiteSpace(resultStr) 
                    ? null
                    : String.Format(CultureInfo.CurrentCulture, resultStr, Math.Abs(diff));
            }
        }

        /// <summary>
        /// This method is to get the Tooltip String value from diff.
        /// </summary>
        /// <param name="diff"></param>
        /// <returns>returns tooltip string value as per the diff.</returns>
        private static string GetToolTipStringFromDiff(int diff) 
        {           
                // Equal positions return no tooltip, and ToolTip then returns null.
                if (diff > 0)
                    return UITranslator.GetString(ProFitStringEnums.ProFitStringKeys.DLP_ProgressBar_Turndown_Tooltip);
                else if (diff < 0)
                    return UITranslator.GetString(ProFitStringEnums.ProFitStringKeys.DLP_ProgressBar_Fullon_Tooltip);
                else
                    return null;
        }

        /// <summary>
        /// These setters do not raise change notification on their own; Refresh raises a single
        /// notification for all properties at the end.
        /// </summary>
        public int ProgrammedSetting { get; set; }
        public int MinimumSetting { get; set; }
        public int MaximumSetting { get; set; }

        public abstract int AverageStep { get; }
        public abstract int SelectionRangeMaximum { get; }
        public abstract int SelectionRangeMinimum { get; }

        public int SelectionRange
        {
            get
            {
                // This is a span in dB. For example, a maximum of 7, a minimum of 3 and a StepSize
                // of 2 give 8.
                return (this.SelectionRangeMaximum - this.SelectionRangeMinimum) * StepSize;
            }
        }

        public String FormattedSelectionRange { get; set; }

        public FittingSide Side { get; private set; }

        public IEnumerable<int> Steps { get; set; }
    }
}
