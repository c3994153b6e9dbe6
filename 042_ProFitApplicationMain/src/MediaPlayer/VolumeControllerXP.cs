using System;

namespace ProFit.Application.Main.MediaPlayer
{
    /// <summary>
    /// Refusing stand-in for the volume controller of Windows 2000/XP (major version 5 or lower),
    /// which VolumeController picks there. Its mixer calls are in no file, and this runtime starts
    /// on no such Windows, so reaching it refuses.
    /// </summary>
    public sealed class VolumeControllerXP
    {
        public static IVolumeController Instance
        {
            get { throw new NotSupportedException("The Windows 2000/XP volume controller is not available."); }
        }
    }
}
