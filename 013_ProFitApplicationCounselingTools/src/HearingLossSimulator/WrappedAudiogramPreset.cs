/*
 * Wraps an audiogram preset for display in a selectable list. The constructor builds a new
 * base-class instance from the given preset's description, audiograms, key and favorite flag. It
 * then picks a normal and a disabled brush from the supplied resources by that key. IsChecked adds
 * selection state that raises PropertyChanged only on a real change. Refresh derives that state by
 * comparing a preset type with this key, so calling it with one type on every wrapper checks the
 * matching ones and unchecks the rest.
 */
using System;
using System.ComponentModel;
using ProFit.Application.MVC;
using System.Windows;
using System.Windows.Media;


namespace ProFit.Application.CounselingTools.HearingLossSimulator
{
    public class WrappedAudiogramPreset : AudiogramPreset, INotifyPropertyChanged
    {
        //we'll look up the brush based on the type
        Brush _presetBrush;
        /// <summary>
        /// Set once during construction by LookupBrushes; with no setter and no change
        /// notification, bindings see a value fixed for the wrapper's lifetime.
        /// </summary>
        public Brush PresetBrush
        {
            get { return _presetBrush; }
        }

        //we'll look up the brush based on the type
        Brush _disabledPresetBrush;
        public Brush DisabledPresetBrush
        {
            get { return _disabledPresetBrush; }
        }

        /// <summary>
        /// The wrapper copies the preset's values into its own base part rather than keeping a
        /// reference to the passed preset. Brush lookup runs after the base constructor and throws
        /// for an unsupported key, so construction fails instead of yielding a wrapper without
        /// brushes.
        /// </summary>
        public WrappedAudiogramPreset(AudiogramPreset preset, ResourceDictionary resources)
            : base(preset.TranslatedDescription, preset.Audiograms, preset.Key, preset.UserFavorite)
        {
            //we'll look up the brushes based on the type
            LookupBrushes(preset.Key, resources);
        }

        //Wrap the AudiogramPreset to add an IsChecked property    
        bool _isChecked = false;
        public bool IsChecked
        {
            get
            {
                return _isChecked;
            }
            set
            {
                // Skipping equal values means a Refresh that leaves the state unchanged raises no
                // PropertyChanged, so bound views are not updated needlessly.
                if (value != _isChecked)
                {
                    _isChecked = value;
                    OnNotifyPropertyChanged("IsChecked");
                }
            }
        }

        /// <summary>
        /// Raised only for IsChecked; the brushes and the base preset values never notify.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        void OnNotifyPropertyChanged(string propertyName)
        {
            // With no subscriber attached the event is null, so the change is stored silently.
            if (this.PropertyChanged != null) PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }

        public void Refresh(AudiogramPresetType preset)
        {
            // Example: a wrapper keyed FlatMod becomes checked on Refresh(FlatMod) and unchecked
            // on Refresh(RisingMild).
            IsChecked = (preset == this.Key);
        }

        /// <summary>
        /// Maps each supported preset type to two resource keys, one for the normal brush and the
        /// same name with a _disabled suffix; the cast throws if a found resource is not a Brush.
        /// </summary>
        void LookupBrushes(AudiogramPresetType presetType, ResourceDictionary resources)
        {
            switch (presetType)
            {
                case AudiogramPresetType.FlatMld:
                    _presetBrush = (Brush)resources["hls_grad_flat_mild"];
                    _disabledPresetBrush = (Brush)resources["hls_grad_flat_mild_disabled"];
                    break;
                case AudiogramPresetType.FlatMod:
                    _presetBrush = (Brush)resources["hls_grad_flat_moderate"];
                    _disabledPresetBrush = (Brush)resources["hls_grad_flat_moderate_disabled"];
                    break;
                case AudiogramPresetType.FlatSev:
                    _presetBrush = (Brush)resources["hls_grad_flat_severe"];
                    _disabledPresetBrush = (Brush)resources["hls_grad_flat_severe_disabled"];
                    break;
                case AudiogramPresetType.FlatNotched:
                    _presetBrush = (Brush)resources["hls_grad_flat_notched"];
                    _disabledPresetBrush = (Brush)resources["hls_grad_flat_notched_disabled"];
                    break;
                case AudiogramPresetType.Notched500MildMod:
                    _presetBrush = (Brush)resources["hls__500mild_mod"];
                    _disabledPresetBrush = (Brush)resources["hls__500mild_mod_disabled"];
                    break;
                case AudiogramPresetType.Notched500ModSev:
                    _presetBrush = (Brush)resources["hls__500mod_severe"];
                    _disabledPresetBrush = (Brush)resources["hls__500mod_severe_disabled"];
                    break;
                case AudiogramPresetType.Notched1000MildMod:
                    _presetBrush = (Brush)resources["hls__000mild_mod"];
                    _disabledPresetBrush = (Brush)resources["hls__000mild_mod_disabled"];
                    break;
                case AudiogramPresetType.Notched1000ModSev:
                    _presetBrush = (Brush)resources["hls__000mod_severe"];
                    _disabledPresetBrush = (Brush)resources["hls__000mod_severe_disabled"];
                    break;
                case AudiogramPresetType.RisingMild:
                    _presetBrush = (Brush)resources["hls_grad_rising_mild"];
                    _disabledPresetBrush = (Brush)resources["hls_grad_rising_mild_disabled"];
                    break;
                case AudiogramPresetType.RisingMod:
                    _presetBrush = (Brush)resources["hls_grad_rising_mod"];
                    _disabledPresetBrush = (Brush)resources["hls_grad_rising_mod_disabled"];
                    break;
                case AudiogramPresetType.RisingSevere:
                    _presetBrush = (Brush)resources["hls_grad_rising_severe"];
                    _disabledPresetBrush = (Brush)resources["hls_grad_rising_severe_disabled"];
                    break;
                case AudiogramPresetType.SteepSlopeMild:
                    _presetBrush = (Brush)resources["hls_steep_slope_mild"];
                    _disabledPresetBrush = (Brush)resources["hls_steep_slope_mild_disabled"];
                    break;
                case AudiogramPresetType.SteepSlopeMod:
                    _presetBrush = (Brush)resources["hls_steep_slope_mod"];
                    _disabledPresetBrush = (Brush)resources["hls_steep_slope_mod_disabled"];
                    break;
                case AudiogramPresetType.SteepSlopeSevere:
                    _presetBrush = (Brush)resources["hls_steep_slope_severe"];
                    _disabledPresetBrush = (Brush)resources["hls_steep_slope_severe_disabled"];
                    break;
                case AudiogramPresetType.Cookiebite:
                    _presetBrush = (Brush)resources["hls_cookiebite"];
                    _disabledPresetBrush = (Brush)resources["hls_cookiebite_disabled"];
                    break;
                // Any other preset type makes the constructor throw, so each type that can reach
                // this wrapper needs a case here and both resources.
                default:
                    throw new Exception("No brush for audiogram preset type");                    
            }
        }
    }
}
