/*
 * Backs a dialog that edits DSL v5 fitting-formula options for the left and right instruments. The
 * constructor binds each side's device to its instrument and fills the shared patient and
 * audiometry lists plus each device's coupler-difference and unaided-gain lookups. SetActive then
 * copies the instruments' current formula options into the view model, with Loading raised so the
 * copying is not fed back. OK writes the edited values back to each device's formula options
 * inside one undo transaction and raises CloseCommandExecuted; Cancel only raises that event.
 */
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.VirtualFitting.ComponentFramework.Data;
using ProFit.Application.FittingLogicCore;
using ProFit.Framework.Communications;
using ProFit.Framework.Components;
using Zenrovio.Shared.Framework.MVVM;
using System;
using System.Collections.ObjectModel;
using System.ComponentModel.Composition;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using ProFitStringEnums;

namespace ProFit.Application.FittingViews.DSLIOOptions
{
    /// <summary>
    /// The class is exported per import rather than shared, so each dialog gets its own option
    /// state.
    /// </summary>
    [Export]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    public class DSLIOOptionsViewModel : BinauralFittingViewModel
    {
        /// <summary>
        /// Holds the left and right devices plus the shared lookup lists and patient type that the
        /// view binds to.
        /// </summary>
        public DSLv5Options DSLv5Options { get; set; }

        /// <summary>
        /// Commands are created first, then the options object is built and populated once;
        /// SetActive later refreshes it against the instruments.
        /// </summary>
        [ImportingConstructor]
        public DSLIOOptionsViewModel(IFittingViewModelContext context) : base(context)
        {
            CancelCommand = new DelegateCommand(ExecuteCancel);
            OKCommand = new DelegateCommand(ExecuteOK, CanExecuteOK);

            DSLv5Options = new DSLv5Options();

            Initialize(DSLv5Options);
        }

        /// <summary>
        /// Each activation reloads the options from the instruments, so edits left unconfirmed from
        /// an earlier visit are overwritten.
        /// </summary>
        protected override void SetActive()
        {
            base.SetActive();

            Refresh(DSLv5Options);
        }

        protected override void SetInactive()
        {
            base.SetInactive();
        }

        /// <summary>
        /// Device initialization comes first; the coupler and unaided-gain builders then query
        /// HasDevice and spectrum members on each device. RefreshLookups runs last, after every
        /// full list has been filled.
        /// </summary>
        private void Initialize(DSLv5Options dsl5Options)
        {
            dsl5Options.LeftDevice.Initialize(GetInstrument(Side.Left));
            dsl5Options.RightDevice.Initialize(GetInstrument(Side.Right));

            LoadPatientTypeList(dsl5Options);
            LoadAudiometryTypeList(dsl5Options);
            LoadRealEarCouplerDifferenceTypeList(dsl5Options);
            LoadRealEarUnaidedGainTypeList(dsl5Options);

            dsl5Options.LeftDevice.RefreshLookups();
            dsl5Options.RightDevice.RefreshLookups();
        }

        /// <summary>
        /// Falls back to one ear when both are not supported. For example, left supported and right
        /// not gives Left; left unsupported gives Right, even when neither side is supported.
        /// </summary>
        public override FittingSide CurrentSide
        {
            get
            {
                if (DSLv5Options.LeftDevice.IsSupported && DSLv5Options.RightDevice.IsSupported)
                {
                    return base.CurrentSide;
                }
                return DSLv5Options.LeftDevice.IsSupported ? FittingSide.Left : FittingSide.Right;
            }
            set => base.CurrentSide = value;
        }

        /// <summary>
        /// One patient type list serves both ears, with Adult and Child entries and translated
        /// captions.
        /// </summary>
        private static void LoadPatientTypeList(DSLv5Options dsl5Options)
        {
            dsl5Options.PatientTypeList = new ObservableCollection<PatientTypeItem>
                                      {
                                          new PatientTypeItem(UITranslator.GetString(ProFitStringKeys.capAdult), PatientType.Adult),
                                          new PatientTypeItem(UITranslator.GetString(ProFitStringKeys.capChildren), PatientType.Child)
                                      };
        }

        /// <summary>
        /// The boolean passed to each item is true only for the air and bone entries and false for
        /// the rest.
        /// </summary>
        private static void LoadAudiometryTypeList(DSLv5Options dsl5Options)
        {
            dsl5Options.AudiometryTypeList = new ObservableCollection<AudiometryTypeItem>();

            dsl5Options.AudiometryTypeList.Add(new AudiometryTypeItem(UITranslator.GetString(ProFitStringKeys.capThresholdUsingAir), AudiometryType.Air, true));

            dsl5Options.AudiometryTypeList.Add(new AudiometryTypeItem(UITranslator.GetString(ProFitStringKeys.capThresholdUsingBone), AudiometryType.Bone, true));

            dsl5Options.AudiometryTypeList.Add(new AudiometryTypeItem(UITranslator.GetString(ProFitStringKeys.capThresholdUsingAbrBekesy), AudiometryType.AbrBekesy, false));
            dsl5Options.AudiometryTypeList.Add(new AudiometryTypeItem(UITranslator.GetString(ProFitStringKeys.capThresholdUsingAbrClicK), AudiometryType.AbrClicK, false));
            dsl5Options.AudiometryTypeList.Add(new AudiometryTypeItem(UITranslator.GetString(ProFitStringKeys.capThresholdUsingAbrToneBurst), AudiometryType.AbrToneBurst, false));

            dsl5Options.AudiometryTypeList.Add(new AudiometryTypeItem(UITranslator.GetString(ProFitStringKeys.capThresholdUsingAssr), AudiometryType.Assr, false));

            dsl5Options.AudiometryTypeList.Add(new AudiometryTypeItem(UITranslator.GetString(ProFitStringKeys.capThresholdUsingValue), AudiometryType.Spectrum, false));
        }

        /// <summary>
        /// The items go into each device's full list in this order, so the standard-deviation entry
        /// comes before the automatically measured one even though both use
        /// RealEarCouplerDifferenceType.Standard.
        /// </summary>
        private static void LoadRealEarCouplerDifferenceTypeList(DSLv5Options dsl5Options)
        {
            AddRealEarCouplerDifferenceType(dsl5Options, UITranslator.GetString(ProFitStringKeys.capStandardDeviation), RealEarCouplerDifferenceType.Standard, false, dsl5Options.LeftDevice.CreateRealEarCouplerDifferenceSpectrumModel(true), dsl5Options.RightDevice.CreateRealEarCouplerDifferenceSpectrumModel(true));

            AddRealEarCouplerDifferenceType(dsl5Options, UITranslator.GetString(ProFitStringKeys.capManuallyEnteredValues), RealEarCouplerDifferenceType.Spectrum, false, dsl5Options.LeftDevice.RealEarCouplerDifferenceCustomSpectrum, dsl5Options.RightDevice.RealEarCouplerDifferenceCustomSpectrum);
            AddRealEarCouplerDifferenceType(dsl5Options, UITranslator.GetString(ProFitStringKeys.capOpenFit), RealEarCouplerDifferenceType.OpenFit, false, dsl5Options.LeftDevice.RealEarCouplerDifferenceCustomSpectrum, dsl5Options.RightDevice.RealEarCouplerDifferenceCustomSpectrum);
            AddRealEarCouplerDifferenceType(dsl5Options, UITranslator.GetString(ProFitStringKeys.capLowGainInsert), RealEarCouplerDifferenceType.InsertLow, false, dsl5Options.LeftDevice.RealEarCouplerDifferenceCustomSpectrum, dsl5Options.RightDevice.RealEarCouplerDifferenceCustomSpectrum);
            AddRealEarCouplerDifferenceType(dsl5Options, UITranslator.GetString(ProFitStringKeys.capHighGainInsert), RealEarCouplerDifferenceType.InsertHigh, false, dsl5Options.LeftDevice.RealEarCouplerDifferenceCustomSpectrum, dsl5Options.RightDevice.RealEarCouplerDifferenceCustomSpectrum);

            // The automatic entry gets its own spectrum model, created with an extra true
            // argument, which Refresh can find through IsAutoREM.
            AddRealEarCouplerDifferenceType(dsl5Options, UITranslator.GetString(ProFitStringKeys.capMeasuredAutomatically), RealEarCouplerDifferenceType.Standard, true, dsl5Options.LeftDevice.CreateRealEarCouplerDifferenceSpectrumModel(true, true), dsl5Options.RightDevice.CreateRealEarCouplerDifferenceSpectrumModel(true, true));
        }

        /// <summary>
        /// A side with no device gets no entry. Auto-REM items use the constructor overload taking
        /// isAutoREM, so the type argument is ignored for them.
        /// </summary>
        private static void AddRealEarCouplerDifferenceType(DSLv5Options dsl5Options, string text, RealEarCouplerDifferenceType type, bool isAutoREM, SpectrumModel leftSpectrumModel, SpectrumModel rightSpectrumModel)
        {
            if (isAutoREM)
            {
                if (dsl5Options.LeftDevice.HasDevice)
                {
                    dsl5Options.LeftDevice.RealEarCouplerDifferenceFullList.Add(new LookupItem<RealEarCouplerDifferenceType>(text, isAutoREM, leftSpectrumModel));
                }
                if (dsl5Options.RightDevice.HasDevice)
                {
                    dsl5Options.RightDevice.RealEarCouplerDifferenceFullList.Add(new LookupItem<RealEarCouplerDifferenceType>(text, isAutoREM, rightSpectrumModel));
                }
            }
            else
            {
                if (dsl5Options.LeftDevice.HasDevice)
                {
                    dsl5Options.LeftDevice.RealEarCouplerDifferenceFullList.Add(new LookupItem<RealEarCouplerDifferenceType>(text, type, leftSpectrumModel));
                }
                if (dsl5Options.RightDevice.HasDevice)
                {
                    dsl5Options.RightDevice.RealEarCouplerDifferenceFullList.Add(new LookupItem<RealEarCouplerDifferenceType>(text, type, rightSpectrumModel));
                }
            }

        }

        /// <summary>
        /// Mirrors the coupler-difference builder: fixed entries first, then one automatically
        /// measured entry with its own spectrum model.
        /// </summary>
        private void LoadRealEarUnaidedGainTypeList(DSLv5Options dsl5Options)
        {
            AddRealEarUnaidedGainType(dsl5Options, UITranslator.GetString(ProFitStringKeys.capStandardDeviation), RealEarUnaidedGainType.Standard, false, dsl5Options.LeftDevice.CreateRealEarUnaidedGainSpectrumModel(true), dsl5Options.RightDevice.CreateRealEarUnaidedGainSpectrumModel(true));

            AddRealEarUnaidedGainType(dsl5Options, UITranslator.GetString(ProFitStringKeys.capHearingAidSpeechMap), RealEarUnaidedGainType.Spectrum, false, dsl5Options.LeftDevice.RealEarUnaidedGainCustomSpectrum, dsl5Options.RightDevice.RealEarUnaidedGainCustomSpectrum);
            AddRealEarUnaidedGainType(dsl5Options, UITranslator.GetString(ProFitStringKeys.capMaleDistributedEarling), RealEarUnaidedGainType.Male, false, dsl5Options.LeftDevice.RealEarUnaidedGainCustomSpectrum, dsl5Options.RightDevice.RealEarUnaidedGainCustomSpectrum);
            AddRealEarUnaidedGainType(dsl5Options, UITranslator.GetString(ProFitStringKeys.capFemaleDistributedEarling), RealEarUnaidedGainType.Female, false, dsl5Options.LeftDevice.RealEarUnaidedGainCustomSpectrum, dsl5Options.RightDevice.RealEarUnaidedGainCustomSpectrum);

            AddRealEarUnaidedGainType(dsl5Options, UITranslator.GetString(ProFitStringKeys.capMeasuredAutomatically), RealEarUnaidedGainType.Standard, true, dsl5Options.LeftDevice.CreateRealEarUnaidedGainSpectrumModel(true, true), dsl5Options.RightDevice.CreateRealEarUnaidedGainSpectrumModel(true, true));
        }

        /// <summary>
        /// Same branching as AddRealEarCouplerDifferenceType: an auto entry is keyed by its flag
        /// rather than by type, and only sides with a device receive items.
        /// </summary>
        private static void AddRealEarUnaidedGainType(DSLv5Options dsl5Options, string text, RealEarUnaidedGainType type, bool isAutoREM, SpectrumModel leftSpectrumModel, SpectrumModel rightSpectrumModel)
        {
            if (isAutoREM)
            {
                if (dsl5Options.LeftDevice.HasDevice)
                {
                    dsl5Options.LeftDevice.RealEarUnaidedGainFullList.Add(new LookupItem<RealEarUnaidedGainType>(text, isAutoREM, leftSpectrumModel));
                }
                if (dsl5Options.RightDevice.HasDevice)
                {
                    dsl5Options.RightDevice.RealEarUnaidedGainFullList.Add(new LookupItem<RealEarUnaidedGainType>(text, isAutoREM, rightSpectrumModel));
                }
            }
            else
            {
                if (dsl5Options.LeftDevice.HasDevice)
                {
                    dsl5Options.LeftDevice.RealEarUnaidedGainFullList.Add(new LookupItem<RealEarUnaidedGainType>(text, type, leftSpectrumModel));
                }
                if (dsl5Options.RightDevice.HasDevice)
                {
                    dsl5Options.RightDevice.RealEarUnaidedGainFullList.Add(new LookupItem<RealEarUnaidedGainType>(text, type, rightSpectrumModel));
                }
            }
        }

        /// <summary>
        /// The patient type comes from the left options, else from the right, else defaults to
        /// Child. First throws if that value has no entry in PatientTypeList. The result is stored
        /// on DSLv5Options, the instance SetActive passes in.
        /// </summary>
        private void Refresh(DSLv5Options dsl5Options)
        {
            //We are changing the view model itself so we need to disable updating the view model so we don't loop.
            dsl5Options.Loading = true;

            Refresh(dsl5Options.LeftDevice);
            Refresh(dsl5Options.RightDevice);

            DSLv5Options.PatientType = dsl5Options.PatientTypeList.First((f) => f.Value == ((dsl5Options.LeftDevice?.FittingFormulaOptions?.PatientType) ?? dsl5Options.RightDevice?.FittingFormulaOptions?.PatientType ?? PatientType.Child));

            dsl5Options.Loading = false;
        }

        /// <summary>
        /// Sides without a device are left untouched. Each First call below throws
        /// InvalidOperationException when no lookup entry matches the stored option.
        /// </summary>
        private void Refresh(Device device)
        {
            if (device.HasDevice)
            {
                device.IsSupported = IsInstrumentSupported(device.FittingInstrument);
                // Auto REM counts as available only when the instrument reports an active measured
                // real-ear state; a missing instrument or data manager yields false.
                device.AutoREMAvailable = device.FittingInstrument?.AutoRealEarMeasurementDataManager?.IsMeasuredRealEarActive ?? false;
                device.Audiometry = DSLv5Options.AudiometryTypeList.First((f) => f.Value == device.FittingFormulaOptions?.AudiometryType);
                // With auto REM available, both selections go to the automatic entries regardless
                // of the stored types; otherwise they are matched against the stored enum values.
                if (device.AutoREMAvailable)
                {
                    device.RealEarCouplerDifference = device.RealEarCouplerDifferenceList.First((f) => f.IsAutoREM);
                    device.RealEarUnaidedGain = device.RealEarUnaidedGainList.First((f) => f.IsAutoREM);
                }
                else
                {
                    device.RealEarCouplerDifference = device.RealEarCouplerDifferenceList.First((f) => f.Value == device.FittingFormulaOptions?.RealEarCouplerDifferenceType);
                    device.RealEarUnaidedGain = device.RealEarUnaidedGainList.First((f) => f.Value == device.FittingFormulaOptions?.RealEarUnaidedGainType);
                }

                device.IsAuditoryBrainstemResponseEnabled = device.FittingFormulaOptions?.IsAuditoryBrainstemResponseEnabled ?? false;
                device.AuditoryBrainstemResponseType = device.FittingFormulaOptions?.AuditoryBrainstemResponseType ?? AuditoryBrainstemResponseType.None;

                // A spectrum is loaded only when it is editable and the stored data is present.
                // FittingFormulaOptions is dereferenced directly here, unlike the null-conditional
                // reads above.
                if (device.AudiometrySpectrum.ReadOnly == false && device.FittingFormulaOptions.Thresholds != null)
                {
                    device.AudiometrySpectrum.LoadSpectrum(device.FittingFormulaOptions.Thresholds);
                }
                if (device.RealEarCouplerDifferenceSpectrum.ReadOnly == false && device.FittingFormulaOptions.RealEarCouplerDifference != null)
                {
                    device.RealEarCouplerDifferenceSpectrum.LoadSpectrum(device.FittingFormulaOptions.RealEarCouplerDifference);
                }
                if (device.RealEarUnaidedGainSpectrum.ReadOnly == false && device.FittingFormulaOptions.RealEarUnaidedGain != null)
                {
                    device.RealEarUnaidedGainSpectrum.LoadSpectrum(device.FittingFormulaOptions.RealEarUnaidedGain);
                }

                // Supported devices get the rule's average insert coupler difference and average
                // unaided gain loaded into the standard entries. First picks the
                // standard-deviation item because it was added before the automatic one.
                if (device.IsSupported)
                {
                    //These allow us to display the default spectrum in the UI for comparison purposes
                    device.RealEarCouplerDifferenceFullList.First((f) => f.Value == RealEarCouplerDifferenceType.Standard).SpectrumModel.LoadSpectrum(device.AcousticViewConversionService.GetAverageInsertRealEarCouplerDifference(device.FittingFormulaOptions.DSLv5InputSpectrumDefinition, FittingFormulaName.Dslio5Rule));
                    device.RealEarUnaidedGainFullList.First((f) => f.Value == RealEarUnaidedGainType.Standard).SpectrumModel.LoadSpectrum(device.AcousticViewConversionService.GetAverageRealEarUnaidedGain(device.FittingFormulaOptions.DSLv5InputSpectrumDefinition, FittingFormulaName.Dslio5Rule, null));

                    // The measured unaided gain goes into the automatic unaided-gain entry only;
                    // the automatic coupler-difference entry is not loaded here.
                    if (device.AutoREMAvailable)
                    {
                        device.RealEarUnaidedGainFullList.First((f) => f.IsAutoREM).SpectrumModel.LoadSpectrum(device.AcousticViewConversionService.GetRealEarUnaidedGain(device.FittingFormulaOptions.DSLv5InputSpectrumDefinition, FittingFormulaName.Dslio5Rule, null));
                    }
                }
            }
        }

        /// <summary>
        /// The base handler runs first, so CurrentSide already reflects the new side when it is
        /// checked.
        /// </summary>
        protected override void OnSideChanged(EventArgs e)
        {
            base.OnSideChanged(e);

            //If the user is attempting to switch sides than that means we want to edit them individually.
            if (CurrentSide != FittingSide.Binaural)
            {
                DSLv5Options.ApplyBinauarally = false;
            }
        }

        /// <summary>
        /// Returns true only when the instrument's target uses the DSL i/o v5 rule. A null
        /// instrument or null target gives null, which does not equal that rule, so the result is
        /// false.
        /// </summary>
        protected override bool IsInstrumentSupported(IFittingInstrument fi)
        {
            return (fi != null ? fi.Target?.FittingFormulaName : null) == FittingFormulaName.Dslio5Rule;
        }

        #region DefaultButtons

        /// <summary>
        /// Raised by both buttons; the owner reads the arguments to tell OK from Cancel and whether
        /// to run a best fit.
        /// </summary>
        public event EventHandler<DSLIOOptionsDialogCloseEventArgs> CloseCommandExecuted;

        public ICommand CancelCommand { get; private set; }

        /// <summary>
        /// Cancel writes nothing back and reports DoBestFit false with Cancelled true.
        /// </summary>
        private void ExecuteCancel(object parameter)
        {
            CloseCommandExecuted?.Invoke(this, new DSLIOOptionsDialogCloseEventArgs(false, true));
        }

        public DelegateCommand OKCommand { get; private set; }

        /// <summary>
        /// The command parameter becomes DoBestFit through Convert.ToBoolean with the invariant
        /// culture; for example, the string "True" or a boxed true gives true, and null gives
        /// false. Writes happen inside an ignore-transactions scope nested in one named undo
        /// transaction. The transaction is committed only after the scope is disposed. An exception
        /// before that point leaves CommitTransaction uncalled.
        /// </summary>
        private void ExecuteOK(object obj)
        {
            BeginTransaction();
            using (GlobalFittingData.Instance.UndoMgr.AcquireIgnoreTransactionsScope())
            {
                UpdateTargets();

                CloseCommandExecuted?.Invoke(this, new DSLIOOptionsDialogCloseEventArgs(Convert.ToBoolean(obj, CultureInfo.InvariantCulture)));
            }
            CommitTransaction();
        }

        /// <summary>
        /// OK is always enabled, so validation happens only when targets are written.
        /// </summary>
        private bool CanExecuteOK(object arg)
        {
            return true;
        }
        #endregion DefaultButtons

        #region Update targets

        /// <summary>
        /// Left is written before right; each side is handled independently.
        /// </summary>
        private void UpdateTargets()
        {
            UpdateTargets(DSLv5Options.LeftDevice);
            UpdateTargets(DSLv5Options.RightDevice);
        }

        /// <summary>
        /// A side with no formula options is skipped entirely. Every other side receives the shared
        /// patient type plus its own selections and spectra, and Validate runs last, after all
        /// values are set.
        /// </summary>
        private void UpdateTargets(Device device)
        {
            if (device.FittingFormulaOptions != null)
            {
                device.FittingFormulaOptions.PatientType = DSLv5Options.PatientType.Value;
                device.FittingFormulaOptions.AudiometryType = device.Audiometry.Value;
                device.FittingFormulaOptions.Thresholds = device.AudiometrySpectrum.GetSpectrum();
                device.FittingFormulaOptions.AuditoryBrainstemResponseType = device.AuditoryBrainstemResponseType;
                device.FittingFormulaOptions.IsAuditoryBrainstemResponseEnabled = device.IsAuditoryBrainstemResponseEnabled;
                device.FittingFormulaOptions.RealEarCouplerDifferenceType = device.RealEarCouplerDifference.Value;
                device.FittingFormulaOptions.RealEarCouplerDifference = device.RealEarCouplerDifferenceSpectrum.GetSpectrum();
                device.FittingFormulaOptions.RealEarUnaidedGainType = device.RealEarUnaidedGain.Value;
                device.FittingFormulaOptions.RealEarUnaidedGain = device.RealEarUnaidedGainSpectrum.GetSpectrum();
                // If auto REM is available but either selection is not the automatic entry, the
                // instrument's automatic measurement for that side is cleared. For example,
                // switching only unaided gain to a manual type still clears it.
                if (device.AutoREMAvailable)
                {
                    if (!device.RealEarUnaidedGain.IsAutoREM || !device.RealEarCouplerDifference.IsAutoREM)
                    {
                        GetInstrument(device.Side).AutoRealEarMeasurementDataManager.ClearAutoRealEarMeasurement();
                    }
                }
                device.FittingFormulaOptions.Validate();
            }
        }

        /// <summary>
        /// The transaction caption is the translated DSL i/o options text, which names the step in
        /// undo history.
        /// </summary>
        public void BeginTransaction()
        {
            GlobalFittingData.Instance.UndoMgr.UndoTransactionBegin(UITranslator.GetString(ProFitStringKeys.txtDSLIOOptions));
        }

        /// <summary>
        /// Must pair with BeginTransaction; ExecuteOK calls the two around the write-back.
        /// </summary>
        public void CommitTransaction()
        {
            GlobalFittingData.Instance.UndoMgr.UndoTransactionEnd();
        }
        #endregion Update targets
    }

    /// <summary>
    /// Carries the close result: DoBestFit comes from the OK parameter, and Cancelled is true only
    /// from the Cancel command.
    /// </summary>
    public class DSLIOOptionsDialogCloseEventArgs : EventArgs
    {
        public bool DoBestFit { get; }
        public bool Cancelled { get; }

        /// <summary>
        /// Cancelled defaults to false, so the OK path passes only the best-fit flag.
        /// </summary>
        public DSLIOOptionsDialogCloseEventArgs(bool doBestFit, bool cancelled = false)
        {
            DoBestFit = doBestFit;
            Cancelled = cancelled;
        }
    }
}
