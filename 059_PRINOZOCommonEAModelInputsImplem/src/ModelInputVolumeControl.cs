/*
 * Keeps a fixed table set and a position that can change, and raises ModelChanged only when the
 * position really changes.
 */
using System;

namespace PRINOZO.Common.EAModel.Inputs.Implementation
{
    /// <summary>
    /// Holds the volume control table and position; a changed position raises ModelChanged.
    /// </summary>
    public class ModelInputVolumeControl : IModelInputVolumeControl, IModelChangeNotifier
    {
        private int _volumeControlIndex;

        public ModelInputVolumeControl(int volumeControlTableSet, int initialVolumeControlIndex)
        {
            VolumeControlTableSet = volumeControlTableSet;
            _volumeControlIndex = initialVolumeControlIndex;
        }

        public int VolumeControlTableSet { get; }

        public int VolumeControlIndex
        {
            get => _volumeControlIndex;
            set
            {
                // E.g. at index 5, setting 5 does nothing, while setting 6 stores it and raises
                // the event once. The table set cannot change after construction.
                if (_volumeControlIndex == value)
                    return;
                _volumeControlIndex = value;
                ModelChanged?.Invoke(this, new ModelChangedEventArgs());
            }
        }

        public event EventHandler<ModelChangedEventArgs> ModelChanged;
    }
}
