/*
 * Exposes one static GUID, named as a class identifier for the HLS effect.
 */
using System;

namespace ProFit.Helpers.SoundEnvironments
{
    public class EffectConstants
    {
        public static System.Guid CLSID_HLSEFFECT = new Guid("E70FD77F-1E1D-4D1B-A08E-BB57F7BB49DB");
    }
}
