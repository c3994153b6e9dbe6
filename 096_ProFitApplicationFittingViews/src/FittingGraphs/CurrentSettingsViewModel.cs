using ProFit.Application.FittingLogicCore;
using ProFit.Application.FittingViews;
using ProFit.Framework.Components;
using ProFit.Framework.Utils;
using System;
using System.ComponentModel.Composition;
using System.Linq;
using PRINOZO.Common.ComponentFramework;
using PRINOZO.Common.EAModel;
using PRINOZO.VirtualFitting.ComponentFramework.Data;
using PRINOZO.VirtualFitting.Services.RealEarModeling.ModeledOutput;
using ProFitStringEnums;

namespace ProFit.Application.FittingViews.FittingGraphs
{
    #region Class CurrentSettingsViewModel
    /// <summary>
    /// Defines the CurrentSettingsViewModel class.
    /// </summary>
    /// <seealso cref="BinauralFittingViewModel" />
    [Export]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    public class CurrentSettingsViewModel : BinauralFittingViewModel
    {
        /// <summary>
        /// When set, this input source replaces the one derived from the current memory index; null
        /// restores the default.
        /// </summary>
        private MecoModelInputSource? _overrideModelInputSource;
        private bool _isShowing;
        private bool _isHovering;
        private bool _currentScreenSupportsCurrentSettings = true;
        #region Constructors
        /// <summary>
        /// Initializes a new instance of the <see cref="CurrentSettingsViewModel"/> class.
        /// </summary>
        /// <param name="vmContext">The view model context.</param>
        /// <remarks>Called by MEF to instantiate the class when the PartManager is composed.</remarks>
        [ImportingConstructor]
        public CurrentSettingsViewModel(
            IFittingViewModelContext vmContext)
            : base(vmContext)
        {
        }
        #endregion Constructors

        #region Properties
        /// <summary>
        /// Gets the side.
        /// </summary>
        /// <value>The side.</value>
        /// <remarks>Imported by MEF when the PartManager is composed.</remarks>
        [Import]
        public FittingSide Side { get; set; }
        /// <summary>
        /// Gets or sets the current memory index provider.
        /// </summary>
        /// <value>The current memory index provider.</value>
        /// <remarks>Imported by MEF when the PartManager is composed.</remarks>
        [Import]
        public ICurrentMemoryIndexProvider CurrentMemoryIndexProvider { get; set; }
        /// <summary>
        /// Gets the fitting instrument for the side.
        /// </summary>
        /// <value>The fitting instrument.</value>
        private IFittingInstrument FittingInstrument { get => Instruments[this.Side]; }

        #endregion Properties

        #region Methods
        /// <summary>
        /// Sets itself to be active. Always called after its part is imported by PartManager
        /// (via importer), and after the importer is added to the Layout.
        /// </summary>
        protected override void SetActive()
        {
            base.SetActive();

            FittingInstrument.FittingDataChanged += FittingInstrument_FittingDataChanged;
            // Value is computed on read, so the binding is told to re-read it once the instrument
            // handler is attached.
            this.OnPropertyChanged(nameof(Value));
        }

        /// <summary>
        /// Sets itself to be inactive. Always called after its importer is removed from the
        /// Layout, and before it's removed from the PartContainer via PartManager.
        /// </summary>
        protected override void SetInactive()
        {
            FittingInstrument.FittingDataChanged -= FittingInstrument_FittingDataChanged;

            base.SetInactive();
        }

        /// <summary>
        /// Handles the FittingDataChanged event of the FittingInstrument control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="FittingDataChangedEventArgs"/> instance containing the event data.</param>
        private void FittingInstrument_FittingDataChanged(object sender, FittingDataChangedEventArgs e)
        {
            // Only model changes can alter the acoustic settings summary, so other fitting data
            // changes are ignored.
            if (e.ModelChanged)
            {
                this.OnPropertyChanged(nameof(Value));
            }
        }

        /// <summary>
        /// Callers pass null to go back to the current memory's input source.
        /// </summary>
        public void OverrideModelInputSource(MecoModelInputSource? inputSource)
        {
            _overrideModelInputSource = inputSource;
            this.OnPropertyChanged(nameof(Value));
        }

        public string Value
        {
            get
            {
                // Returns empty whenever the settings are hidden, so no modeling work runs for a
                // hidden overlay.
                if (ShowSettings)
                {
                    var modelingResponse = FittingInstrument.VirtualHearingAid?.GetComponent<IModelingResponseService>();
                    if (modelingResponse != null)
                    {
                        var graphDisplay = GetGraphDisplayString(FittingDataManager.Coupler, FittingDataManager.LevelUnit);
                        var inputType = GetInputTypeString(FittingDataManager.InputStimulus);
                        // Example: with no override and memory index 2, the settings are taken for
                        // the input source mapped from index 2.
                        var currentSettings = modelingResponse?.GetCurrentAcousticSettings(_overrideModelInputSource ?? CurrentMemoryIndexProvider.CurrentMemoryIndex.ToMecoModelInputSource(), FittingDataManager.Coupler, FittingDataManager.InputStimulus);
                        // Invariant formatting keeps numbers in the summary independent of the
                        // user's culture.
                        return FormattableString.Invariant($"{currentSettings.ToString()} {graphDisplay}: {inputType}");
                    }
                }
                return "";
            }
        }

        /// <summary>
        /// Gets the input type string.
        /// </summary>
        /// <param name="inputStimulus">The input stimulus.</param>
        /// <returns></returns>
        private string GetInputTypeString(InputStimulusType inputStimulus)
        {
            switch (inputStimulus)
            {
                case InputStimulusType.Sinusoid:
                    return UITranslator.GetString(ProFitStringKeys.Sinusoid);
                case InputStimulusType.Speech:
                    return UITranslator.GetString(ProFitStringKeys.Speech);
                // Other stimulus types yield an empty input type, leaving just the trailing colon
                // in the summary.
                default: return string.Empty;
            }
        }

        private string GetGraphDisplayString(CouplerMode coupler, LevelUnit viewMode)
        {
            string graphDisplayString;

            // The text depends on both the coupler mode and the level unit; any other coupler mode
            // gives an empty string.
            switch (coupler)
            {
                case CouplerMode.Input:
                    if (viewMode == LevelUnit.dBSPL)
                    {
                        graphDisplayString = UITranslator.GetString(ProFitStringKeys.DisplayMaxStableGainSPL);
                    }
                    else
                    {
                        graphDisplayString = UITranslator.GetString(ProFitStringKeys.DisplayMaxStableGaindBHL);
                    }
                    break;
                case CouplerMode.Output:
                    if (viewMode == LevelUnit.dBSPL)
                    {
                        graphDisplayString = UITranslator.GetString(ProFitStringKeys.Predicted2CcOutputSPL);
                    }
                    else
                    {
                        graphDisplayString = UITranslator.GetString(ProFitStringKeys.Predicted2CcOutputdBHL);
                    }
                    break;
                default: graphDisplayString = string.Empty; break;
            }
            return graphDisplayString;
        }

        /// <summary>
        /// Gets a value indicating whether this instance is showing.
        /// </summary>
        /// <value>
        /// <c>true</c> if this instance is showing; otherwise, <c>false</c>.
        /// </value>
        public bool IsShowing
        {
            get => _isShowing;
            set
            {
                // Dependent properties are raised only when the value really changed, avoiding a
                // needless recompute of Value.
                if (SetProperty(ref _isShowing, value, nameof(IsShowing)))
                {
                    this.OnPropertyChanged(nameof(ShowSettings));
                    this.OnPropertyChanged(nameof(Value));
                }
            }
        }

        public bool IsHovering {
            get => _isHovering; 
            set {
                if (SetProperty(ref _isHovering, value, nameof(IsHovering)))
                {
                    this.OnPropertyChanged(nameof(ShowSettings));
                    this.OnPropertyChanged(nameof(Value));
                }
            }
        }

        public bool ShowSettings
        {
            // The screen flag overrides both: on an unsupported screen the settings stay hidden
            // even while hovering or pinned.
            get => CurrentScreenSupportsCurrentSettings && (_isHovering || _isShowing);
        }

        public bool CurrentScreenSupportsCurrentSettings
        {
            get => _currentScreenSupportsCurrentSettings;
            set
            {
                // Unlike the other setters this raises on every assignment, even if the value is
                // unchanged.
                _currentScreenSupportsCurrentSettings = value;
                OnPropertyChanged(nameof(ShowSettings));
                OnPropertyChanged(nameof(Value));
            }
        }

        #endregion Methods
    }
    #endregion Class
}
