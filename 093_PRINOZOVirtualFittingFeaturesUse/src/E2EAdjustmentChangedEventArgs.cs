/*
 * Event data carrying the gesture adjustment passed in as changed and whether the change was
 * raised during deserialization; both values are fixed at construction.
 */
using System;

namespace PRINOZO.VirtualFitting.Features.UserControls
{
    public class E2EAdjustmentChangedEventArgs : EventArgs
    {
        public IGestureAdjustment ChangedAdjustment { get; }
        public bool IsDeserializing { get; }

        public E2EAdjustmentChangedEventArgs(IGestureAdjustment changedAdjustment, bool isDeserializing)
        {
            ChangedAdjustment = changedAdjustment;
            IsDeserializing = isDeserializing;
        }
    }
}
