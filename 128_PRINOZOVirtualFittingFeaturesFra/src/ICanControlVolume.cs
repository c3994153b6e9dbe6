using System;

namespace PRINOZO.VirtualFitting.Features.Framework
{
    /// <summary>
    /// A feature that can control the volume.
    /// </summary>
    public interface ICanControlVolume
    {
        /// <summary>
        /// Listeners rely on IsControllingVolumeChanged when this value flips, rather than polling.
        /// </summary>
        bool IsControllingVolume { get; }
        event EventHandler<IsControllingVolumeChangedEventArgs> IsControllingVolumeChanged;
    }
}
