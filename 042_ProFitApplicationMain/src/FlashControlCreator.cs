/*
 * Probes once whether the COM class with the CLSID given below can be instantiated, then returns
 * the cached answer on every later call.
 */
using System;
using System.Runtime.InteropServices;

namespace ProFit.Application.Main
{
    public class FlashControlCreator
    {
        private static bool _canCreateSet = false;
        private static bool _canCreateFlashControl = false;
        public static bool CanCreateFlashControl
        {
            get
            {
                if (_canCreateSet)
                    return _canCreateFlashControl;

                try
                {
                    var flashControl = Activator.CreateInstance(Type.GetTypeFromCLSID(new Guid("{d27cdb6e-ae6d-11cf-96b8-444553540000}")));
                    if (flashControl != null)
                    {
                        Marshal.ReleaseComObject(flashControl);
                        _canCreateFlashControl = true;
                    }
                }
                catch { }
                // Any exception from the lookup or activation is swallowed, leaving the result
                // false; the flag is set either way, so the probe never repeats.
                _canCreateSet = true;
                return _canCreateFlashControl;
            }
        }
    }
}
