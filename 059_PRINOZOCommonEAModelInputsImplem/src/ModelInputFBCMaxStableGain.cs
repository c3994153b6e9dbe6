/*
 * Holds six max-stable digital gain curves, named by Omni or Dir, Off or On, plus a HighFrequency
 * variant of the Dir pair. Every curve starts null, and each setter stores the new list and raises
 * ModelChanged tagged Memory1 unless it is the same reference. No length or null check is made on
 * these lists, unlike the per-channel lists of ModelInputMeco.
 */
using System;
using System.Collections.Generic;

namespace PRINOZO.Common.EAModel.Inputs.Implementation
{
    public class ModelInputFBCMaxStableGain : IModelInputFBCMaxStableGain, IModelChangeNotifier
    {
        private IReadOnlyList<double> _omniOffMaxStableDigitalGainCurve;
        private IReadOnlyList<double> _omniOnMaxStableDigitalGainCurve;
        private IReadOnlyList<double> _dirOffMaxStableDigitalGainCurve;
        private IReadOnlyList<double> _dirOnMaxStableDigitalGainCurve;
        private IReadOnlyList<double> _dirOffHighFrequencyMaxStableDigitalGainCurve;
        private IReadOnlyList<double> _dirOnHighFrequencyMaxStableDigitalGainCurve;

        /// <summary>
        /// Handlers receive Memory1 for a change to any of the six curves, so the arguments alone
        /// do not say which one changed.
        /// </summary>
        public event EventHandler<ModelChangedEventArgs> ModelChanged;

        public IReadOnlyList<double> OmniOffMaxStableDigitalGainCurve
        {
            get => _omniOffMaxStableDigitalGainCurve;
            set
            {
                // Both operands are of interface type, so == compares references: a new list with
                // the same values still raises the event.
                if (_omniOffMaxStableDigitalGainCurve == value)
                    return;
                _omniOffMaxStableDigitalGainCurve = value;
                ModelChanged?.Invoke(this, new ModelChangedEventArgs(MecoModelInputSource.Memory1));
            }
        }

        public IReadOnlyList<double> OmniOnMaxStableDigitalGainCurve
        {
            get => _omniOnMaxStableDigitalGainCurve;
            set
            {
                // Same reference check as above; assigning null to a curve that is already null
                // raises nothing.
                if (_omniOnMaxStableDigitalGainCurve == value)
                    return;
                _omniOnMaxStableDigitalGainCurve = value;
                ModelChanged?.Invoke(this, new ModelChangedEventArgs(MecoModelInputSource.Memory1));
            }
        }

        public IReadOnlyList<double> DirOffMaxStableDigitalGainCurve
        {
            get => _dirOffMaxStableDigitalGainCurve;
            set
            {
                if (_dirOffMaxStableDigitalGainCurve == value)
                    return;
                _dirOffMaxStableDigitalGainCurve = value;
                ModelChanged?.Invoke(this, new ModelChangedEventArgs(MecoModelInputSource.Memory1));
            }
        }

        public IReadOnlyList<double> DirOnMaxStableDigitalGainCurve
        {
            get => _dirOnMaxStableDigitalGainCurve;
            set
            {
                if (_dirOnMaxStableDigitalGainCurve == value)
                    return;
                _dirOnMaxStableDigitalGainCurve = value;
                ModelChanged?.Invoke(this, new ModelChangedEventArgs(MecoModelInputSource.Memory1));
            }
        }

        public IReadOnlyList<double> DirOffHighFrequencyMaxStableDigitalGainCurve
        {
            get => _dirOffHighFrequencyMaxStableDigitalGainCurve;
            set
            {
                // The HighFrequency curves follow the same rule and raise the same Memory1 tag as
                // the other Dir curves.
                if (_dirOffHighFrequencyMaxStableDigitalGainCurve == value)
                    return;
                _dirOffHighFrequencyMaxStableDigitalGainCurve = value;
                ModelChanged?.Invoke(this, new ModelChangedEventArgs(MecoModelInputSource.Memory1));
            }
        }

        public IReadOnlyList<double> DirOnHighFrequencyMaxStableDigitalGainCurve
        {
            get => _dirOnHighFrequencyMaxStableDigitalGainCurve;
            set
            {
                if (_dirOnHighFrequencyMaxStableDigitalGainCurve == value)
                    return;
                _dirOnHighFrequencyMaxStableDigitalGainCurve = value;
                ModelChanged?.Invoke(this, new ModelChangedEventArgs(MecoModelInputSource.Memory1));
            }
        }
    }
}
