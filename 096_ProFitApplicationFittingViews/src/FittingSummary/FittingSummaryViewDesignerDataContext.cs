/*
 * Design-time data contexts for the fitting summary view. They are plain classes with settable
 * properties that mirror the bindings of the running view, so a XAML designer can render sample
 * content. The top-level context exposes per-side instrument info, several untyped collections and
 * three commands. Only StatusDesignerDataContext computes a value: its AdjustmentSupport is
 * derived from whether either side has an adjustment. None of the setters raise change
 * notifications.
 */
using ProFit.Application.FittingViews.FittingSummary.Status;
using ProFit.Framework.Components;
using Zenrovio.Shared.Framework.MVVM;
using System.Collections;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Input;

namespace ProFit.Application.FittingViews.FittingSummary
{
    public class FittingSummaryViewDesignerDataContext : INotifyPropertyChanged
    {
        public FittingSummaryViewDesignerDataContext()
        {
            // The commands are no-op delegates, so buttons bound to them work in the designer
            // without any action behind them.
            ResetDataLogCommand = new DelegateCommand(o => { });
            SaveCommand = new DelegateCommand(o => { });
            PrintCommand = new DelegateCommand(o => { });
        }

        public FittingSide CurrentSide { get; set; }

        public InstrumentInfoDesignerDataContext RightInstrumentInfo { get; set; }

        public InstrumentInfoDesignerDataContext LeftInstrumentInfo { get; set; }

        /// <summary>
        /// The collections are typed as plain IEnumerable, so any list of sample rows can be
        /// assigned.
        /// </summary>
        public IEnumerable MemoryEnvironments { get; set; }

        public bool IsFrequencyTranslationSupported { get; set; }

        public IEnumerable FrequencyTranslations { get; set; }

        public bool IsEarToEarConfigurationSupported { get; set; }

        public IEnumerable UserControlSyncingSettings { get; set; }

        public IEnumerable BinauralProcessingSettings { get; set; }

        /// <summary>
        /// Unlike the other members, this one uses the real statuses view model type rather than a
        /// designer class.
        /// </summary>
        public FittingSummaryStatusesViewModel StatusesViewModel { get; set; }

        public bool IsWirelessAccessoriesSupported { get; set; }

        public IEnumerable Accessories { get; set; }

        public string FittingComments { get; set; }

        public IEnumerable Indicators { get; set; }

        public ICommand ResetDataLogCommand { get; set; }

        public ICommand SaveCommand { get; set; }

        public ICommand PrintCommand { get; set; }


        public event PropertyChangedEventHandler PropertyChanged;

        private void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
    }

    /// <summary>
    /// Sample description of the instrument on one side. InstrumentImage is a System.Drawing image,
    /// not a WPF image source.
    /// </summary>
    public class InstrumentInfoDesignerDataContext
    {
        public FittingSide Side { get; set; }

        public string DisplayName { get; set; }

        public string SerialNumber { get; set; }

        public string FirmwareVersion { get; set; }

        public Image InstrumentImage { get; set; }
    }

    /// <summary>
    /// One row per memory, holding the left and right values side by side rather than one object
    /// per side.
    /// </summary>
    public class MemoryEnvironmentDesignerDataContext
    {
        public FittingSide CurrentSide { get; set; }

        public string MemoryIndex { get; set; }

        public string RightEnvironment { get; set; }

        public bool IsRightStarNormal { get; set; }

        public string RightFittingFormula { get; set; }

        public string LeftEnvironment { get; set; }

        public bool IsLeftStarNormal { get; set; }

        public string LeftFittingFormula { get; set; }
    }

    public class EarToEarSettingDesignerDataContext
    {
        public string EarToEarSettingName { get; set; }

        public bool EarToEarSettingEnabled { get; set; }
    }

    /// <summary>
    /// Status row with per-side text plus an optional per-side adjustment. A null adjustment means
    /// that side has nothing to adjust.
    /// </summary>
    public class StatusDesignerDataContext
    {
        public FittingSide CurrentSide { get; set; }

        public string StatusName { get; set; }

        public string RightStatus { get; set; }

        public string LeftStatus { get; set; }

        public object StatusToolTip { get; set; }

        public AdjustmentDesignerDataContext RightAdjustment { get; set; }

        public AdjustmentDesignerDataContext LeftAdjustment { get; set; }

        /// <summary>
        /// Reports AdjustmentNotSupported only when both sides lack an adjustment. For example,
        /// LeftAdjustment null with RightAdjustment set still reports Supported. It is computed on
        /// every read and never raises a change notification.
        /// </summary>
        public AdjustmentSupport AdjustmentSupport
        {
            get
            {
                if (LeftAdjustment == null && RightAdjustment == null)
                {
                    return AdjustmentSupport.AdjustmentNotSupported;
                }
                return AdjustmentSupport.Supported;
            }
        }
    }

    /// <summary>
    /// Sample adjustment for one side. Items holds the choices and SelectedValue the status value
    /// shown as selected.
    /// </summary>
    public class AdjustmentDesignerDataContext
    {
        public FittingSide Side { get; set; }

        /// <summary>
        /// Lets the view tell the current side's adjustment apart from the other side's.
        /// </summary>
        public bool IsSideCurrent { get; set; }

        public AdjustmentSupport AdjustmentSupport { get; set; }

        public IEnumerable Items { get; set; }

        public AdjustmentStatusValue<string> SelectedValue { get; set; }
    }

    /// <summary>
    /// Carries the same two properties as EarToEarSettingDesignerDataContext.
    /// </summary>
    public class EarToEarSettingDataContext
    {
        public string EarToEarSettingName { get; set; }

        public bool EarToEarSettingEnabled { get; set; }
    }

    /// <summary>
    /// One type serves both indicator rows and frequency translation rows, each with a per-side
    /// boolean status.
    /// </summary>
    public class IndicatorOrFrequencyTranslationDesignerDataContext
    {
        public FittingSide CurrentSide { get; set; }
        
        public string Name { get; set; }

        public BoolPerSideStatus RightStatus { get; set; }

        public BoolPerSideStatus LeftStatus { get; set; }
    }
}
