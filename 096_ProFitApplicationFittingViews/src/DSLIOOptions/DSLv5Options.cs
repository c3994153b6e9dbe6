/*
 * Holds the DSL v5 options for a left and a right Device plus a patient type, and keeps the two
 * sides in step. Each Device's property and spectrum-value events come back here. When binaural
 * editing is on and both sides are supported, a selection or a per-frequency input on one side is
 * copied to the other. Dirty combines this object's own tracker with both devices' state, and
 * stays false while Loading is set.
 */
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.VirtualFitting.ComponentFramework.Data;
using ProFit.Framework.Components;
using ProFit.Resources.GlobalResources;
using Zenrovio.Shared.Framework.MVVM;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;

namespace ProFit.Application.FittingViews.DSLIOOptions
{
    public class DSLv5Options : PropertyChangedViewModel
    {
        private bool _loading;

        private ObservableCollection<AudiometryTypeItem> _audiometryTypeItemList;

        private ObservableCollection<PatientTypeItem> _patientTypeList;

        private PatientTypeItem _patientType;

        /// <summary>
        /// The user's binaural choice as stored; ApplyBinauarally honours it only while
        /// BothSupported holds.
        /// </summary>
        private bool _applyBinauarally;

        public DirtyValueTrackerCollection DirtyValueTrackerCollection { get; set; }

        /// <summary>
        /// Extra switch, on by default, that gates only the per-frequency copying in the two
        /// spectrum handlers; selection mirroring in OnDevicePropertyChanged ignores it.
        /// </summary>
        public bool ApplyValuesBinaurally = true;

        public DSLv5Options()
        {
            LeftDevice = new Device() { Side = Side.Left };
            RightDevice = new Device() { Side = Side.Right };
            
            AttachEvents(LeftDevice);
            AttachEvents(RightDevice);

            // Only PatientType is tracked here; device settings count through each Device's own
            // Dirty.
            DirtyValueTrackerCollection = new DirtyValueTrackerCollection(new List<IDirtyValueTracker>
            {
                new DirtyValueTracker<PatientTypeItem>(() => PatientType),
            });
        }

        /// <summary>
        /// Set this to true before filling in values and back to false afterwards. Only the change
        /// to false does work: it records every tracker's current value as the clean baseline, so
        /// loaded data does not count as an edit, and then raises Dirty. Setting it to true raises
        /// nothing.
        /// </summary>
        public bool Loading
        {
            get => _loading;
            set
            {
                _loading = value;
                if (!value)
                {
                    LeftDevice.DirtyValueTrackerCollection.UpdateWithCurrentValue();
                    RightDevice.DirtyValueTrackerCollection.UpdateWithCurrentValue();
                    DirtyValueTrackerCollection.UpdateWithCurrentValue();
                    OnPropertyChanged("Dirty");
                }
            }
        }

        /// <summary>
        /// Example: with Loading false and only RightDevice dirty this is true; with Loading true
        /// it is false whatever the trackers hold.
        /// </summary>
        public bool Dirty => !Loading && (DirtyValueTrackerCollection.Dirty || LeftDevice.Dirty || RightDevice.Dirty);

        /// <summary>
        /// Used for both devices, so each handler below has to work out which side sent the event.
        /// </summary>
        private void AttachEvents(Device device)
        {
            device.PropertyChanged += OnDevicePropertyChanged;
            device.RealEarCouplerDifferenceValueChanged += new System.EventHandler<SpectrumValueChangedEventArgument>(OnRealEarCouplerDifferenceValueChanged);
            device.RealEarUnaidedGainValueChanged += new System.EventHandler<SpectrumValueChangedEventArgument>(OnRealEarUnaidedGainValueChanged);
        }

        private void OnRealEarUnaidedGainValueChanged(object sender, SpectrumValueChangedEventArgument e)
        {
            if (ApplyValuesBinaurally && ApplyBinauarally)
            {
                // The selected gain tables are compared by Value; two sides with nothing selected
                // also compare equal.
                var leftRealEarUnaidedGainType = LeftDevice.RealEarUnaidedGain?.Value;
                var rightRealEarUnaidedGainType = RightDevice.RealEarUnaidedGain?.Value;

                if (leftRealEarUnaidedGainType == rightRealEarUnaidedGainType) //Only update one-side if table is assigned to both sides 
                {
                    // Example: an edit at 1000 Hz on LeftDevice writes the same text into
                    // RightDevice's 1000 Hz entry. First throws if the other spectrum has no entry
                    // at that frequency.
                    var otherDevice = (e.Device == LeftDevice) ? RightDevice : LeftDevice;
                    var otherValue = otherDevice.RealEarUnaidedGainSpectrum.ValueList.First(f => f.Frequency == e.SpectrumValue.Frequency);
                    // Copying the text rather than Value makes the other entry run its own
                    // parsing, so both sides end up with the same text and number.
                    otherValue.InputValue = e.SpectrumValue.InputValue;
                }
            }
            OnPropertyChanged("Dirty");
        }

        /// <summary>
        /// Same steps as the unaided-gain handler, applied to the coupler-difference spectra.
        /// </summary>
        private void OnRealEarCouplerDifferenceValueChanged(object sender, SpectrumValueChangedEventArgument e)
        {
            if (ApplyValuesBinaurally && ApplyBinauarally)
            {
                var lefrRealEarCouplerDifferenceType = LeftDevice.RealEarCouplerDifference?.Value;
                var rightRealEarCouplerDifferenceType = RightDevice.RealEarCouplerDifference?.Value;

                if (lefrRealEarCouplerDifferenceType == rightRealEarCouplerDifferenceType) //Only update one-side if table is assigned to both sides 
                {
                    var otherDevice = (e.Device == LeftDevice) ? RightDevice : LeftDevice;
                    var otherValue = otherDevice.RealEarCouplerDifferenceSpectrum.ValueList.First(f => f.Frequency == e.SpectrumValue.Frequency);
                    otherValue.InputValue = e.SpectrumValue.InputValue;
                }
            }
            OnPropertyChanged("Dirty");
        }

        public ObservableCollection<AudiometryTypeItem> AudiometryTypeList
        {
            get => _audiometryTypeItemList;
            set => SetProperty(ref _audiometryTypeItemList, value, "AudiometryTypeList");
        }

        public ObservableCollection<PatientTypeItem> PatientTypeList
        {
            get => _patientTypeList;
            set => SetProperty(ref _patientTypeList, value, "PatientTypeList");
        }

        public PatientTypeItem PatientType
        {
            get => _patientType;
            set
            {
                if (SetProperty(ref _patientType, value, "PatientType"))
                {
                    OnPropertyChanged("Dirty");
                }
            }
        }

        private void OnDevicePropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            //Apply changes to other device; but do not update the other's dirty value tracker
            switch (e.PropertyName)
            {
                // IsSupported feeds BothSupported, which in turn gates ApplyBinauarally.
                case nameof(Device.IsSupported):
                    OnPropertyChanged(nameof(BothSupported));
                    break;
                case nameof(Device.Audiometry):
                case nameof(Device.RealEarCouplerDifference):
                case nameof(Device.RealEarUnaidedGain):
                case nameof(Device.IsAuditoryBrainstemResponseEnabled):
                case nameof(Device.AuditoryBrainstemResponseType):

                    if (ApplyBinauarally)
                    {
                        var device = sender as Device;
                        var otherDevice = device == LeftDevice ? RightDevice : LeftDevice;

                        switch (e.PropertyName)
                        {
                            case nameof(Device.Audiometry):
                                // Audiometry items come from the shared AudiometryTypeList, so the
                                // item with the same Value is taken from there; First throws if
                                // none has it.
                                otherDevice.Audiometry = AudiometryTypeList.First(f => f.Value == device.Audiometry.Value);
                                break;
                            case nameof(Device.RealEarCouplerDifference):
                                // Each device has its own table list, so the entry is found by
                                // Matches (same IsAutoREM flag and Value) rather than by reusing
                                // the sender's item.
                                otherDevice.RealEarCouplerDifference = otherDevice.RealEarCouplerDifferenceList.First(f => f.Matches(device.RealEarCouplerDifference));
                                break;
                            case nameof(Device.RealEarUnaidedGain):
                                otherDevice.RealEarUnaidedGain = otherDevice.RealEarUnaidedGainList.First(f => f.Matches(device.RealEarUnaidedGain));
                                break;
                            default:
                                // The two brainstem-response properties are copied by name through
                                // reflection, and only when the property can be both read and
                                // written.
                                var otherDeviceProperty = otherDevice.GetType().GetProperty(e.PropertyName);
                                if (otherDeviceProperty.CanWrite && otherDeviceProperty.CanRead)
                                {
                                    otherDeviceProperty.SetValue(otherDevice, otherDeviceProperty.GetValue(sender));
                                }
                                break;
                        }
                    }
                    OnPropertyChanged("Dirty");
                    break;
            }
        }

        public bool ApplyBinauarally
        {
            // Example: stored true but RightDevice unsupported gives false, so no handler copies
            // anything.
            get => BothSupported && _applyBinauarally;
            set => SetProperty(ref _applyBinauarally, value, nameof(ApplyBinauarally));
        }

        public bool BothSupported => LeftDevice.IsSupported && RightDevice.IsSupported;

        public Device LeftDevice { get; set; }

        public Device RightDevice { get; set; }
    }
}
