/*
 * Carries a fitting side together with one preset index per ear, all set at once by the
 * constructor into public, writable fields.
 */
using ProFit.Framework.Components;

namespace ProFit.Application.MVC
{
    public class SwitchResult
    {
        public FittingSide _NewSide;
        /// <summary>
        /// The -1 initializers never survive construction, since the only constructor overwrites
        /// both indices with its arguments.
        /// </summary>
        public int _NewRightPresetIndex = -1;
        public int _NewLeftPresetIndex = -1;

        public SwitchResult(FittingSide newSide, int newRightPresetIndex, int newLeftPresetIndex)
        {
            _NewSide = newSide;
            _NewRightPresetIndex = newRightPresetIndex;
            _NewLeftPresetIndex = newLeftPresetIndex;
        }
    }
}
