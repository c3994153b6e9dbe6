/*
 * Event arguments with one flag that tells handlers whether the change happened during
 * deserialization.
 */
using System;

namespace PRINOZO.VirtualFitting.Features.Framework.Adjustments
{
  public class AdjustmentChangedEventArgs : EventArgs
  {
    public AdjustmentChangedEventArgs(bool isDeserializing = false)
    {
      IsDeserializing = isDeserializing;
    }

    public bool IsDeserializing { get; }
  }
}
