/*
 * Event arguments carrying one flag, set at construction, telling whether deserialization is in
 * progress.
 */
using System;

namespace PRINOZO.VirtualFitting.Features.Framework
{
    public class IsControllingVolumeChangedEventArgs : EventArgs
    {
        public IsControllingVolumeChangedEventArgs(bool isDeserializing)
        {
            IsDeserializing = isDeserializing;
        }

        public bool IsDeserializing { get; }
    }
}
