using System;

namespace PRINOZO.VirtualFitting.Features.VolumeControl
{
    /// <summary>
    /// Tells whether the volume control settings of both sides are being synchronized.
    /// </summary>
    public interface IVolumeControlSynchronizationInformer
    {
        bool SideSynchronizationInProgress { get; }

        IDisposable BeginTransaction();
    }
}
