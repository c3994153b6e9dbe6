/*
 * Holds the DSL input/output options of one hearing instrument side for the view: audiometry type,
 * brainstem response settings, and the selected real-ear coupler difference and real-ear unaided
 * gain with their spectra. Initialize must run first, with the fitting instrument; it takes the
 * formula options and conversion components from the virtual hearing aid and builds the spectrum
 * models. RefreshLookups filters each full list into the displayed list, keeping Auto entries only
 * while AutoREMAvailable is set. Choosing Auto in one of the two selections pulls the other to
 * Auto, and leaving Auto pulls it to Average. Edits on editable spectra are passed on through two
 * events tagged with this device, and Dirty combines tracked values with spectrum flags.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.VirtualFitting.ComponentFramework.Data;
using PRINOZO.VirtualFitting.Services.RealEarModeling.AcousticViewConversion;
using ProFit.Application.FittingLogicCore;
using ProFit.Framework.Components;
using Zenrovio.Shared.Framework.MVVM;

namespace ProFit.Application.FittingViews.DSLIOOptions
{
    /// <summary>
    /// Change notification comes from SetProperty, which returns true only when the stored value
    /// actually changes; several setters act only in that case.
    /// </summary>
    public class Device : PropertyChangedViewModel
    {
        /// <summary>
        /// Stored flag only; IsSupported also requires HasDevice.
        /// </summary>
        private bool _isSupported;
        private bool _autoREMAvailable;

        private bool _isAuditoryBrainstemResponseEnabled;
        private AuditoryBrainstemResponseType _auditoryBrainstemResponseType;
        private AudiometryTypeItem _audiometry;
        private SpectrumModel _audiometrySpectrum;

        /// <summary>
        /// Each option has three parts: a full list of items, a filtered list bound to the view,
        /// and the selected item taken from that filtered list.
        /// </summary>
        private List<LookupItem<RealEarCouplerDifferenceType>> _realEarCouplerDifferenceFullList;
        private ObservableCollection<LookupItem<RealEarCouplerDifferenceType>> _realEarCouplerDifferenceList;
        private LookupItem<RealEarCouplerDifferenceType> _realEarCouplerDifference;
        private SpectrumModel _realEarCouplerDifferenceSpectrum;

        private List<LookupItem<RealEarUnaidedGainType>> _realEarUnaidedGainFullList;
        private ObservableCollection<LookupItem<RealEarUnaidedGainType>> _realEarUnaidedGainList;
        private LookupItem<RealEarUnaidedGainType> _realEarUnaidedGain;
        private SpectrumModel _realEarUnaidedGainSpectrum;

        public event EventHandler<SpectrumValueChangedEventArgument> RealEarCouplerDifferenceValueChanged;
        public event EventHandler<SpectrumValueChangedEventArgument> RealEarUnaidedGainValueChanged;

        /// <summary>
        /// Tracks plain values only; spectrum edits are checked separately in Dirty.
        /// </summary>
        public DirtyValueTrackerCollection DirtyValueTrackerCollection { get; set; }

        public Device()
        {
            // Each tracker gets a getter lambda, so it reads the current property value whenever
            // it is asked.
            DirtyValueTrackerCollection = new DirtyValueTrackerCollection(new List<IDirtyValueTracker>
            {
                new DirtyValueTracker<AudiometryTypeItem>(() => Audiometry),

                new DirtyValueTracker<LookupItem<RealEarCouplerDifferenceType>>(() => RealEarCouplerDifference),
                new DirtyValueTracker<LookupItem<RealEarUnaidedGainType>>(() => RealEarUnaidedGain),

                new DirtyValueTracker<bool>(() => IsAuditoryBrainstemResponseEnabled),
                new DirtyValueTracker<AuditoryBrainstemResponseType>(() => AuditoryBrainstemResponseType),
            });
        }

        public bool Dirty
        {
            get
            {
                // True if any tracked value changed or any of the three spectra reports dirty; a
                // null spectrum counts as not dirty.
                bool result =   DirtyValueTrackerCollection.Dirty ||
                                AudiometrySpectrum?.Dirty == true ||
                                RealEarUnaidedGainCustomSpectrum?.Dirty == true ||
                                RealEarCouplerDifferenceSpectrum?.Dirty == true;

                return result;
            }
        }
        public Side Side { get; set; }

        /// <summary>
        /// Plain property with no change notification; Initialize sets it from whether a virtual
        /// hearing aid exists.
        /// </summary>
        public bool HasDevice { get; set; }
        public bool IsSupported
        {
            get
            {
                // Example: with a stored true but no device, this returns false.
                return HasDevice && _isSupported;
            }
            set
            {
                SetProperty(ref _isSupported, value);
            }
        }
        public bool AutoREMAvailable
        {
            get
            {
                return _autoREMAvailable;
            }
            set
            {
                // Lists are rebuilt before the selections are checked. Turning Auto off first
                // removes the Auto entries, then any Auto selection is replaced with the Average
                // entry from the new list.
                if (SetProperty(ref _autoREMAvailable, value))
                {
                    RefreshLookups();
                    SetToAverageIfInvalid();
                }
            }
        }

        /// <summary>
        /// The instrument argument is dereferenced, so it must not be null. Without a virtual
        /// hearing aid only HasDevice and FittingInstrument are set. FittingFormulaOptions stays
        /// null, so the spectrum factory methods return null.
        /// </summary>
        public void Initialize(IFittingInstrument fittingInstrument)
        {
            FittingInstrument = fittingInstrument;
            HasDevice = fittingInstrument.VirtualHearingAid != null;
            if (HasDevice)
            {
                FittingFormulaOptions = fittingInstrument.VirtualHearingAid.GetComponent<IFittingFormulaOptions>();
                AcousticViewConversionService = fittingInstrument.VirtualHearingAid.GetComponent<IAcousticViewConversionService>();
                // Custom spectra are created editable, so their value changes are forwarded
                // through this device's events.
                RealEarCouplerDifferenceCustomSpectrum = CreateRealEarCouplerDifferenceSpectrumModel(false, false);
                RealEarUnaidedGainCustomSpectrum = CreateRealEarUnaidedGainSpectrumModel(false, false);

                // The full lists start empty, and RefreshLookups reads them, so they must be
                // filled before it is called.
                RealEarCouplerDifferenceFullList = new List<LookupItem<RealEarCouplerDifferenceType>>();
                RealEarUnaidedGainFullList = new List<LookupItem<RealEarUnaidedGainType>>();

                // Both threshold spectra are read-only. Only the normalized one is loaded with the
                // transform from normalized to estimated hearing loss; the other keeps its initial
                // values.
                NotApplicableHearingLossSpectrum = new SpectrumModel(FittingFormulaOptions.DSLv5InputSpectrumDefinition, true, false);
                NormalizedHearingLossSpectrum = new SpectrumModel(FittingFormulaOptions.DSLv5InputSpectrumDefinition, true, false);
                NormalizedHearingLossSpectrum.LoadSpectrum(FittingFormulaOptions.NormalizedHearingLossToEstimatedHearingLossTransform);

                // Picks the initial AudiometrySpectrum from the current brainstem response
                // settings.
                UpdateThresholdSpectrum();
            }
        }
        public IFittingInstrument FittingInstrument { get; set; }
        public IFittingFormulaOptions FittingFormulaOptions { get; set; }
        public IAcousticViewConversionService AcousticViewConversionService { get; set; }


        private void UpdateThresholdSpectrum()
        {
            // Example: with brainstem response enabled and the type set to NormalizedHearingLoss,
            // the normalized spectrum is shown. If the flag is off, or the type is estimated, the
            // not-applicable spectrum is shown.
            AudiometrySpectrum = (IsAuditoryBrainstemResponseEnabled && AuditoryBrainstemResponseType == AuditoryBrainstemResponseType.NormalizedHearingLoss) ? NormalizedHearingLossSpectrum : NotApplicableHearingLossSpectrum;
        }
        public bool IsAuditoryBrainstemResponseEnabled
        {
            get
            {
                return _isAuditoryBrainstemResponseEnabled;
            }
            set
            {
                if(SetProperty(ref _isAuditoryBrainstemResponseEnabled, value))
                {
                    // Notifies the two derived radio flags so bound views re-read them, then
                    // selects the threshold spectrum again.
                    OnPropertyChanged("NormalizedHearingLoss");
                    OnPropertyChanged("EstimatedHearingLoss");

                    UpdateThresholdSpectrum();
                }
            }
        }
        public AuditoryBrainstemResponseType AuditoryBrainstemResponseType
        {
            get
            {
                return _auditoryBrainstemResponseType;
            }
            set
            {
                if (SetProperty(ref _auditoryBrainstemResponseType, value))
                {
                    OnPropertyChanged("NormalizedHearingLoss");
                    OnPropertyChanged("EstimatedHearingLoss");

                    // Before Initialize, or without a device, the type is kept only locally.
                    if (FittingFormulaOptions != null)
                    {
                        FittingFormulaOptions.AuditoryBrainstemResponseType = value;
                    }

                    UpdateThresholdSpectrum();
                }
            }
        }
        /// <summary>
        /// Radio-style flag derived from the type. Setting false does nothing, so unchecking one
        /// radio button leaves the type unchanged until the other button's true setter switches it.
        /// </summary>
        public bool NormalizedHearingLoss
        {
            get
            {
                return _auditoryBrainstemResponseType == AuditoryBrainstemResponseType.NormalizedHearingLoss;
            }
            set
            {
                if (value)
                {
                    AuditoryBrainstemResponseType = AuditoryBrainstemResponseType.NormalizedHearingLoss;
                }
            }
        }
        public bool EstimatedHearingLoss
        {
            get
            {
                return _auditoryBrainstemResponseType == AuditoryBrainstemResponseType.EstimatedHearingLoss;
            }
            set
            {
                if (value)
                {
                    AuditoryBrainstemResponseType = AuditoryBrainstemResponseType.EstimatedHearingLoss;
                }
            }
        }

        public SpectrumModel NormalizedHearingLossSpectrum { get; set; }
        public SpectrumModel NotApplicableHearingLossSpectrum { get; set; }


        public AudiometryTypeItem Audiometry
        {
            get
            {
                return _audiometry;
            }
            set
            {
                // A new audiometry type that does not allow brainstem response turns the flag off,
                // which in turn switches AudiometrySpectrum. The value is dereferenced here, so
                // null must not be assigned.
                if(SetProperty(ref _audiometry, value))
                {
                    if (!value.AuditoryBrainstemResponseEnabled)
                    {
                        IsAuditoryBrainstemResponseEnabled = false;
                    }
                    if (FittingFormulaOptions != null)
                    {
                        FittingFormulaOptions.AudiometryType = value.Value;
                    }
                }
            }
        }
        public SpectrumModel AudiometrySpectrum
        {
            get
            {
                return _audiometrySpectrum;
            }
            set
            {
                SetProperty(ref _audiometrySpectrum, value);
            }
        }



        public List<LookupItem<RealEarCouplerDifferenceType>> RealEarCouplerDifferenceFullList
        {
            get
            {
                return _realEarCouplerDifferenceFullList;
            }
            set
            {
                SetProperty(ref _realEarCouplerDifferenceFullList, value);
            }
        }
        public ObservableCollection<LookupItem<RealEarCouplerDifferenceType>> RealEarCouplerDifferenceList
        {
            get
            {
                return _realEarCouplerDifferenceList;
            }
            set
            {
                SetProperty(ref _realEarCouplerDifferenceList, value);
            }
        }
        /// <summary>
        /// Syncing with the unaided gain ends because assigning the value a property already holds
        /// makes SetProperty return false. Trace: selecting Auto here sets the unaided gain to
        /// Auto, whose setter sets this property to the same Auto item, which stops the chain.
        /// </summary>
        public LookupItem<RealEarCouplerDifferenceType> RealEarCouplerDifference
        {
            get
            {
                return _realEarCouplerDifference;
            }
            set
            {
                if (SetProperty(ref _realEarCouplerDifference, value))
                {
                    if (AutoREMAvailable)
                    {
                        if (value?.IsAutoREM == true)
                        {
                            // ClinicalTrial#15691 - when the coupler difference is set to <Auto>, the unaided gain should be <Auto> as well
                            RealEarUnaidedGain = RealEarUnaidedGainList.FirstOrDefault(f => f.IsAutoREM) ?? RealEarUnaidedGain;
                        }
                        else if (RealEarUnaidedGain?.IsAutoREM == true)
                        {
                            // ClinicalTrial#16242 - when the coupler difference is set to anything else while the unaided gain is still Auto (because it was just set to measured or average) set the unaided gain to average to avoid error
                            RealEarUnaidedGain = RealEarUnaidedGainList.FirstOrDefault(f => f.Value == RealEarUnaidedGainType.Average);
                        }
                    }

                    // The displayed spectrum follows the selected item; a null selection clears
                    // it.
                    RealEarCouplerDifferenceSpectrum = value?.SpectrumModel;
                }
            }
        }
        public SpectrumModel RealEarCouplerDifferenceSpectrum
        {
            get
            {
                return _realEarCouplerDifferenceSpectrum;
            }
            set
            {
                SetProperty(ref _realEarCouplerDifferenceSpectrum, value);
            }
        }
        /// <summary>
        /// Editable spectrum built in Initialize; its edits reach
        /// RealEarCouplerDifferenceValueChanged.
        /// </summary>
        public SpectrumModel RealEarCouplerDifferenceCustomSpectrum { get; set; }




        public List<LookupItem<RealEarUnaidedGainType>> RealEarUnaidedGainFullList
        {
            get
            {
                return _realEarUnaidedGainFullList;
            }
            set
            {
                SetProperty(ref _realEarUnaidedGainFullList, value);
            }
        }
        public ObservableCollection<LookupItem<RealEarUnaidedGainType>> RealEarUnaidedGainList
        {
            get
            {
                return _realEarUnaidedGainList;
            }
            set
            {
                SetProperty(ref _realEarUnaidedGainList, value);
            }
        }
        /// <summary>
        /// Mirror of RealEarCouplerDifference. Leaving Auto here while the coupler difference is
        /// still Auto sets it to Average, and that setter then finds neither side on Auto, so
        /// nothing more changes.
        /// </summary>
        public LookupItem<RealEarUnaidedGainType> RealEarUnaidedGain
        {
            get
            {
                return _realEarUnaidedGain;
            }
            set
            {
                if (SetProperty(ref _realEarUnaidedGain, value))
                {
                    if (AutoREMAvailable)
                    {
                        if (value?.IsAutoREM == true)
                        {
                            // ClinicalTrial#15691 - when the unaided gain is set to <Auto>, the coupler difference should be <Auto> as well
                            RealEarCouplerDifference = RealEarCouplerDifferenceList.FirstOrDefault(f => f.IsAutoREM) ?? RealEarCouplerDifference;
                        }
                        else if (RealEarCouplerDifference?.IsAutoREM == true)
                        {
                            // ClinicalTrial#16242 - when the unaided gain is set to anything else while the coupler difference is still Auto (because it was just set to measured or average) set the coupler difference to average to avoid error
                            RealEarCouplerDifference = RealEarCouplerDifferenceList.FirstOrDefault(f => f.Value == RealEarCouplerDifferenceType.Average);
                        }
                    }

                    RealEarUnaidedGainSpectrum = value?.SpectrumModel;
                }
            }
        }
        public SpectrumModel RealEarUnaidedGainSpectrum
        {
            get
            {
                return _realEarUnaidedGainSpectrum;
            }
            set
            {
                SetProperty(ref _realEarUnaidedGainSpectrum, value);
            }
        }
        /// <summary>
        /// Editable spectrum built in Initialize; its edits reach RealEarUnaidedGainValueChanged.
        /// </summary>
        public SpectrumModel RealEarUnaidedGainCustomSpectrum { get; set; }


        /// <summary>
        /// Does nothing without a device. New collections are built and assigned, not edited in
        /// place, so bound controls get a property change. The items are the same instances as in
        /// the full lists. Example: full list {Average, Measured, Auto} with AutoREMAvailable off
        /// gives {Average, Measured}.
        /// </summary>
        public void RefreshLookups()
        {
            if (HasDevice)
            {
                ObservableCollection<LookupItem<RealEarCouplerDifferenceType>> realEarCouplerDifferenceList = new ObservableCollection<LookupItem<RealEarCouplerDifferenceType>>();
                RealEarCouplerDifferenceFullList.Where(f => !f.IsAutoREM || AutoREMAvailable).ForEach(f => realEarCouplerDifferenceList.Add(f));
                RealEarCouplerDifferenceList = realEarCouplerDifferenceList;


                ObservableCollection<LookupItem<RealEarUnaidedGainType>> realEarUnaidedGainTypeList = new ObservableCollection<LookupItem<RealEarUnaidedGainType>>();
                RealEarUnaidedGainFullList.Where(f => !f.IsAutoREM || AutoREMAvailable).ForEach(f => realEarUnaidedGainTypeList.Add(f));
                RealEarUnaidedGainList = realEarUnaidedGainTypeList;
            }
        }

        /// <summary>
        /// Swaps an Auto selection for Average once Auto is unavailable. Because AutoREMAvailable
        /// is false here, the setters skip their Auto syncing. Enumerable.First throws
        /// InvalidOperationException if the refreshed list has no Average entry.
        /// </summary>
        private void SetToAverageIfInvalid()
        { 
            if (RealEarUnaidedGain != null && RealEarUnaidedGain.IsAutoREM && !AutoREMAvailable)
            {
                RealEarUnaidedGain = RealEarUnaidedGainList.First(f => f.Value == RealEarUnaidedGainType.Average) ?? RealEarUnaidedGain;
            }

            if(RealEarCouplerDifference != null && RealEarCouplerDifference.IsAutoREM && !AutoREMAvailable)
            {
                RealEarCouplerDifference = RealEarCouplerDifferenceList.First(f => f.Value == RealEarCouplerDifferenceType.Average) ?? RealEarCouplerDifference;

            }
        }

        /// <summary>
        /// Stamps this device on the argument and raises the event again with the original sender,
        /// so listeners can tell which side the edit came from.
        /// </summary>
        private void OnRealEarUnaidedGainValueChanged(object sender, SpectrumValueChangedEventArgument e)
        {
            e.Device = this;
            RealEarUnaidedGainValueChanged?.Invoke(sender, e);
        }
        /// <summary>
        /// Returns null until Initialize has set FittingFormulaOptions. Only editable spectra are
        /// subscribed, so read-only ones never raise this device's events; the subscription is
        /// never removed here.
        /// </summary>
        public SpectrumModel CreateRealEarUnaidedGainSpectrumModel(bool readOnly, bool isAutoREM = false)
        {
            if (FittingFormulaOptions != null)
            {
                var spectrum = new SpectrumModel(FittingFormulaOptions.DSLv5InputSpectrumDefinition, readOnly, isAutoREM);
                if (!readOnly)
                {
                    spectrum.ValueChanged += OnRealEarUnaidedGainValueChanged;
                }
                return spectrum;
            }
            return null;
        }

        /// <summary>
        /// Same forwarding as for unaided gain, but raised on the coupler difference event.
        /// </summary>
        private void OnRealEarCouplerDifferenceValueChanged(object sender, SpectrumValueChangedEventArgument e)
        {
            e.Device = this;
            RealEarCouplerDifferenceValueChanged?.Invoke(sender, e);
        }
        /// <summary>
        /// Same construction as the unaided gain factory, but edits go to
        /// RealEarCouplerDifferenceValueChanged.
        /// </summary>
        public SpectrumModel CreateRealEarCouplerDifferenceSpectrumModel(bool readOnly, bool isAutoREM = false)
        {
            if (FittingFormulaOptions != null)
            {
                var spectrum = new SpectrumModel(FittingFormulaOptions.DSLv5InputSpectrumDefinition, readOnly, isAutoREM);
                if (!readOnly)
                {
                    spectrum.ValueChanged += OnRealEarCouplerDifferenceValueChanged;
                }
                return spectrum;
            }
            return null;
        }
    }
}
