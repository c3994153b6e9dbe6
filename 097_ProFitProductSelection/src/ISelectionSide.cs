using System;
using System.Collections.ObjectModel;
using Zenrovio.Shared.Framework.MVVM;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Common.Definition.FirmwareStructures;
using PRINOZO.TeldeLia.Definition.ProductStructures;
using ProFit.Framework.Components;
using ProFit.ProductSelection.Data;

namespace ProFit.ProductSelection
{
    /// <summary>
    /// This is the most macro-level interface for whatever the "thing to be selected" should be.
    /// </summary>
    public interface ISelectionSide
    {
        /// <summary>
        /// True when a selection is currently held; ClearSelection is the way back to false.
        /// </summary>
        bool HasSelection { get; }
        bool AttemptedDeserializationSuccessful { get; }
        /// <summary>
        /// Callers ask this before changing a selection and go ahead only when it returns true.
        /// Each true result must be followed by exactly one DoneChangingState, which the shown
        /// setters call from a finally block.
        /// </summary>
        bool OkayToChangeState();
        void DoneChangingState();
        event System.ComponentModel.CancelEventHandler StateChanging;
        event System.EventHandler<Side> StateChanged;
        /// <summary>
        /// Lets the owner turn StateChanged notifications off while it makes several changes in a
        /// row.
        /// </summary>
        bool RaiseStateChangedEvent { get; set; }
        void ClearSelection();

    }
}

namespace ProFit.ProductSelection
{
    /// <summary>
    /// The layout style of a filter section.
    /// </summary>
    public enum FilterSectionStyle
    {
        /// <summary>
        /// Numbering starts at 1, so default(FilterSectionStyle), which is 0, names no member.
        /// </summary>
        VerticalCheckboxes = 1,
        HorizontalCheckboxes = 2,
        SegmentedControl = 3,

        // 105 SimulateProducts: the filter styles' singular names
        HorizontalCheckbox = HorizontalCheckboxes,
        VerticalCheckbox = VerticalCheckboxes,
    }
}

namespace ProFit.ProductSelection
{
    /// <summary>
    /// Categories of fitting range rules.
    /// </summary>
    public enum FittingRangeRuleCategory
    {
        /// <summary>
        /// Numbering starts at 2, so neither 0 nor 1 names a member, including the default value.
        /// </summary>
        RIC_Earbud = 2,
        RIC_AP = 3,
        BTE = 4,
        Custom = 5,
        IIC = 6
    }
}

namespace ProFit.ProductSelection
{
    /// <summary>
    /// Used to carry information about a particular selection configuration around.
    /// </summary>
    public class SelectionSerializationEntity
    {
        /// <summary>
        /// These plain ints are cast to enum types only in ToMarketedHearingAidConfigurationKey.
        /// The casts never check range, so an undefined number passes through as an unnamed enum
        /// value.
        /// </summary>
        public int RICRecieverType { get; set; }
        public int CatalogId { get; set; }
        public int MasterMarketingLineId { get; set; }
        public int HearingAidConfigurationId { get; set; }
        public int CrosDeviceType { get; set; }
        public int Side { get; set; }
        public string HardwareParameterSetStyle { get; set; }


        //Access functions
        public MarketedHearingAidConfigurationKey ToMarketedHearingAidConfigurationKey()
        {
            // RICRecieverType is not part of the key, so two entities that differ only there give
            // equal arguments.
            return new MarketedHearingAidConfigurationKey(CatalogId, MasterMarketingLineId, HearingAidConfigurationId, (PRINOZO.Common.ComponentFramework.Data.CrosDeviceType)CrosDeviceType, (PRINOZO.Common.ComponentFramework.Data.Side)Side, HardwareParameterSetStyle);
        }
    }
}

namespace ProFit.ProductSelection
{
    /// <summary>
    /// A 'SelectionInput' represents a labeled input control of a specific type, and can be moved around in a matrix, etc built from the 
    /// 'SelectionInputs' container class and displayed as appropriate in the class factory.
    /// </summary>
    public class SelectionInput : BaseNotifyPropertyChanged
    {
        #region Private Member Variables
        /// <summary>
        /// The only public constructor passes EmptyID, so inputs built through it always report ID
        /// -1.
        /// </summary>
        private const int EmptyID = -1;
        private int m_id = EmptyID;
        private string m_key = "";
        private bool m_checked;
        private ISelectionSide m_parent;
        private string m_text = "";
        private bool m_enabled;
        private string m_tooltip = "";
        private object m_tag;
        #endregion

        #region Public Constructors
        /// <summary>
        /// Basic constructor
        /// </summary>
        /// <param name="parent"></param>
        /// <param name="key"></param>
        /// <param name="text"></param>
        /// <param name="initChecked"></param>
        /// <param name="enabled"></param>
        /// <param name="tooltip"></param>
        public SelectionInput(ISelectionSide parent, string key, string text, bool initChecked, bool enabled, string tooltip)
        {
            // All fields are set here without raising PropertyChanged, because nothing can be
            // bound yet.
            FillLocalizedVariables(EmptyID, parent, key, text, initChecked, enabled, tooltip);
        }
        #endregion

        #region Public Methods
        /// <summary>
        /// Key.
        /// </summary>
        public string Key => m_key;

        /// <summary>
        /// tag
        /// </summary>
        public object Tag
        {
            get => m_tag;
            set => SetProperty(ref m_tag, value, "Tag");
        }

        /// <summary>
        /// Gets the text for the input element described by this input object.
        /// </summary>
        public string Text => m_text;

        /// <summary>
        /// Gets the ID of this SelectionInput
        /// </summary>
        public int ID => m_id;

        /// <summary>
        /// Gets the parent SelectionSide of this SelectionInput
        /// </summary>
        public ISelectionSide Parent => m_parent;

        /// <summary>
        /// Gets or sets whether this SelectionInput is checked.
        /// </summary>
        public bool Checked
        {
            get => m_checked;
            set
            {
                if (m_checked != value)
                {
                    // Raised before the parent is asked. If the parent refuses, m_checked keeps
                    // its old value, and a bound control that re-reads the property gets the
                    // unchanged state back.
                    OnPropertyChanged("Checked");
                    // The value changes only with the parent's consent. A refusal drops the
                    // request without any error.
                    if (m_parent.OkayToChangeState())
                    {
                        try
                        {
                            // Stored before CheckedChanged fires, so handlers read the new value.
                            m_checked = value;
                            OnPropertyChanged("Checked");
                            CheckedChanged?.Invoke(this, System.EventArgs.Empty);
                        }
                        finally
                        {
                            // Runs even when a CheckedChanged handler throws, so the parent's
                            // change state is always released after consent.
                            m_parent.DoneChangingState();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Gets whether the input element represented by this input object is currently enabled
        /// </summary>
        public bool Enabled => m_enabled;

        /// <summary>
        /// Gets the tooltip that is to be used to describe the input element represented by this SelectionInput
        /// </summary>
        public string Tooltip => m_tooltip;
        #endregion

        #region Public Events
        /// <summary>
        /// Event indicating that the Enabled state of this SelectionInput has changed.
        /// </summary>
        public event System.EventHandler EnabledChanged;

        /// <summary>
        /// Event indicating that the Checked state of this SelectionInput has changed.
        /// </summary>
        public event System.EventHandler CheckedChanged;
        #endregion


        #region Private Methods
        #region FillLocalizedVariables
        private void FillLocalizedVariables(int id, ISelectionSide parent, string key, string text, bool initChecked, bool enabled, string tooltip)
        {
            m_id = id;
            m_parent = parent;
            m_key = key;
            m_text = text;
            m_checked = initChecked;
            m_enabled = enabled;
            m_tooltip = tooltip;
        }
        #endregion

        #region SetEnabled
        /// <summary>
        /// Unlike Checked, this does not consult the parent. Enabling is driven from inside the
        /// assembly, not by the user.
        /// </summary>
        internal void SetEnabled(bool enabled)
        {
            // Events fire only on a real change, so repeated calls with the same value are silent.
            if (m_enabled != enabled)
            {
                m_enabled = enabled;
                OnPropertyChanged("Enabled");
                EnabledChanged?.Invoke(this, System.EventArgs.Empty);
            }
        }
        #endregion
        #endregion
    }

}

namespace ProFit.ProductSelection
{
    /// <summary>
    /// A list of SelectionInput objects that can also be looked up by a string key.
    /// </summary>
    public class SelectionInputs : ObservableCollection<SelectionInput>
    {
        /// <summary>
        /// Indexor by key
        /// </summary>
        /// <param name="key">The key.</param>
        /// <returns></returns>
        public SelectionInput this[string key]
        {
            get
            {
                // Linear scan in list order. With duplicate keys the first match wins, and an
                // unknown or null key that matches nothing returns null.
                foreach (SelectionInput si in this)
                {
                    if (si.Key == key)
                    {
                        return si;
                    }
                }
                return null;
            }
        }
    }
}

namespace ProFit.ProductSelection
{
    /// <summary>
    /// A container class that contains a list of SelectionMatrix2 objects.
    /// </summary>
    public class SelectionMatrices : ObservableCollection<SelectionMatrix2>
    {
    }
}

namespace ProFit.ProductSelection
{
    /// <summary>
    /// A graphical representation of a group (or potential) hearing aid configuration that's worth displaying
    /// </summary>
    public class SelectionMatrix2 : BaseNotifyPropertyChanged
    {
        public event EventHandler RecommendedChanged;
        public event EventHandler SelectedChanged;
        private readonly int m_gain;
        private readonly string m_matrixFull;
        private readonly ProductSelectionSide m_parent;
        private readonly int m_peakOutput;
        private readonly string m_slope;
        private readonly string m_matrixPowerLevel;
        private readonly string m_textDisplay;
        private ProductSelectionConfiguration m_instrumentDataThisMatrixRepresents;

        /// <summary>
        /// Reads MarketedHearingAidConfiguration.Matrix eagerly, so a configuration whose
        /// configuration or Matrix is null fails here rather than later.
        /// </summary>
        internal SelectionMatrix2(ProductSelectionSide parent, ProductSelectionConfiguration instrumentDataThisMatrixRepresents)
        {
            m_parent = parent;

            // Aggregated data that this represents.
            m_instrumentDataThisMatrixRepresents = instrumentDataThisMatrixRepresents;
            m_peakOutput = instrumentDataThisMatrixRepresents.MarketedHearingAidConfiguration.Matrix.Output;
            m_gain = instrumentDataThisMatrixRepresents.MarketedHearingAidConfiguration.Matrix.Gain;
            m_slope = "";
            m_matrixPowerLevel = instrumentDataThisMatrixRepresents.MarketedHearingAidConfiguration.MatrixPowerLevel;
            OnPropertyChanged("Slope");

            // Calculated values
            m_matrixFull = (m_peakOutput.ToString((IFormatProvider)System.Globalization.CultureInfo.InvariantCulture) + "/" +
                            m_gain.ToString((IFormatProvider)System.Globalization.CultureInfo.InvariantCulture));
            if (!String.IsNullOrEmpty(m_slope))
            {
                m_matrixFull = m_matrixFull + "/" + m_slope;
                OnPropertyChanged("MatrixFull");
            }
            // The displayed text is the power-level string as stored on the configuration, not the
            // numeric matrix.
            m_textDisplay = m_matrixPowerLevel;
            OnPropertyChanged("TextDisplay");

            // Stuff that changes with user selections.
            m_recommended = false; // We can't know yet...
            m_selected = false; // We can't know yet...
        }


        //Private Member Variables
        private bool m_recommended;
        private bool m_selected;

        /// <summary>
        /// Gets the 'legacy' style MatrixFull representation of the output/gain/slope
        /// </summary>
        internal string MatrixFull => m_matrixFull;

        /// <summary>
        /// The text display that should be shown, according to the selected product field, product, and occlusion.
        /// </summary>
        public string TextDisplay => m_textDisplay;

        /// <summary>
        /// The underlying aggregated data this matrix represents.
        /// </summary>
        internal ProductSelectionConfiguration InstrumentDataThisMatrixRepresents => m_instrumentDataThisMatrixRepresents;

        /// <summary>
        /// Product profile that this represents.
        /// </summary>
        public string ProductProfileThisMatrixRepresents => m_instrumentDataThisMatrixRepresents.MarketedHearingAidConfiguration.ProductProfile;

        /// <summary>
        /// Peak ouput that this represents.
        /// </summary>
        public int PeakOutput => m_peakOutput;

        /// <summary>
        /// Gain that this represents.
        /// </summary>
        public int Gain => m_gain;

        /// <summary>
        /// Slope that this represents.
        /// </summary>
        public string Slope => m_slope ;

        /// <summary>
        /// Whether or not this matrix is recommended
        /// </summary>
        public bool Recommended => m_recommended;

        /// <summary>
        /// Whether or not this matrix is currently selected
        /// </summary>
        public bool Selected
        {
            get => m_selected;
            set
            {
                // Both the value comparison and the parent's consent must pass. OkayToChangeState
                // is called only when the value really differs, so no consent is taken for a
                // no-op.
                if (m_selected != value && m_parent.OkayToChangeState())
                {
                    try
                    {
                        m_selected = value;
                        if (SelectedChanged != null)
                        {
                            SelectedChanged(this, System.EventArgs.Empty);
                            // PropertyChanged for Selected is raised only inside this branch,
                            // after SelectedChanged handlers have run.
                            OnPropertyChanged("Selected");
                        }
                    }
                    finally
                    {
                        // Releases the consent taken above, even if a handler throws.
                        m_parent.DoneChangingState();
                    }
                }
            }
        }

        //Internal method to change the recommended status.
        internal void SetRecommended(bool recommended)
        {
            // Raises only RecommendedChanged, not PropertyChanged. Bindings on Recommended need
            // that event to refresh.
            if (m_recommended != recommended)
            {
                m_recommended = recommended;
                RecommendedChanged?.Invoke(this, System.EventArgs.Empty);
            }
        }
    }
}

namespace ProFit.ProductSelection
{
    /// <summary>
    /// The base "undifferentiated" side of the selection object.  Models the system's notion of what properties are needed.
    /// </summary>
    public interface IHearingAidSelectionConfiguration
    {
        /// <summary>
        /// The key representing the selected hearing aid configuration.
        /// </summary>
        IHearingAidConfigurationKey HearingAidConfigurationKey { get; }

        /// <summary>
        /// Gets the HearingAidConfiguration that's selected
        /// </summary>
        IHearingAidConfiguration HearingAidConfiguration { get; }

        /// <summary>
        /// The firmware configuration for the selected configuration.
        /// </summary>
        FirmwareConfigurationVersion FirmwareConfiguration { get; }

        string ProductProfile { get; set; }
        Style Style { get; set; }
        Tier Tier { get; set; }
        CircuitConfigurationName CircuitConfigurationName { get; set; }
        Matrix Matrix { get; set; }

        CrosDeviceType CrosDeviceType { get; set; }
        int MasterProductLineId { get; set; }
        int CatalogId { get; set; }
    }
}

namespace ProFit.ProductSelection
{
    /// <summary>
    /// Notifies when the left or right audiogram changes and provides the air conduction thresholds per side.
    /// </summary>
    public interface IAudiogramChangedProvider : IDisposable
    {
        /// <summary>
        /// These are separate per-side events. A listener reads the new values through
        /// GetAirConductionThresholdsForSide for the matching side.
        /// </summary>
        event System.EventHandler LeftAudiogramChanged;
        event System.EventHandler RightAudiogramChanged;

        PRINOZO.VirtualFitting.ComponentFramework.Data.AudiogramSpectrum GetAirConductionThresholdsForSide(FittingSide side);
    }
}

namespace ProFit.ProductSelection
{
    /// <summary>
    /// An item of a group that can be selected.
    /// </summary>
    public interface IGroupItem
    {
        /// <summary>
        /// Identifies the item within its group, while Text is what the user sees.
        /// </summary>
        int ID { get; }

        string Text { get; }

        /// <summary>
        /// Settable, so a group can move the selection between its items.
        /// </summary>
        bool IsSelected { get; set; }
    }
}
