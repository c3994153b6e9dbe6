/*
 * Event data for a move between position indexes, with the deserializing flag. It is raised
 * alongside PositionChangedEventArgs by adjustments such as PositionTranslatingAdjustment.
 */
using System;

namespace PRINOZO.VirtualFitting.Features.Framework.Adjustments
{
    public class PositionIndexChangedEventArgs : EventArgs
    {
        public PositionIndexChangedEventArgs(int oldPositionIndex, int newPositionIndex, bool isDeserializing = false)
        {
            OldPositionIndex = oldPositionIndex;
            NewPositionIndex = newPositionIndex;
            IsDeserializing = isDeserializing;
        }

        public int OldPositionIndex { get; }
        public int NewPositionIndex { get; }
        public bool IsDeserializing { get; }
    }
}
