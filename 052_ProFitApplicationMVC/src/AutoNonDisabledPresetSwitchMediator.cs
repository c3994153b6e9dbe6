/*
 * Handles a binaural click when exactly one of the two sides has the preset enabled at the current
 * side's preset index. The switch then goes binaural, and both sides are reset to preset index 0.
 */
using ProFit.Framework.Components;

using FittingSide = ProFit.Framework.Components.FittingSide;

namespace ProFit.Application.MVC
{
    public class AutoNonDisabledPresetSwitchMediator : SideSwitchMediator
    {
        public AutoNonDisabledPresetSwitchMediator()
        {
        }

        public AutoNonDisabledPresetSwitchMediator(SideSwitchMemento memento) : base(memento)
        {
        }

        private bool IsOneSideMemoryDisabledAndTheOtherEnabled
        {
            get
            {
                // The index comes from the right context when the current side is Right, and from
                // the left context for any other side, including Binaural.
                var index = Memento._CurrentSide == FittingSide.Right ? Memento._RightContext.CurrentPresetIndex : Memento._LeftContext.CurrentPresetIndex;

                if (!Memento._LeftContext.IsPresetAtIndexEnabled(index) && Memento._RightContext.IsPresetAtIndexEnabled(index))
                {
                    return true;
                }

                if (Memento._LeftContext.IsPresetAtIndexEnabled(index) && !Memento._RightContext.IsPresetAtIndexEnabled(index))
                {
                    return true;
                }

                return false;
            }
        }

        public override bool IsMediationManaged
        {
            get
            {
                return Memento._ClickedSide == FittingSide.Binaural && IsOneSideMemoryDisabledAndTheOtherEnabled;
            }
        }

        public override SwitchResult ManageSideSwitch()
        {
           // Both sides land on index 0, whichever preset was selected before.
           return new SwitchResult(FittingSide.Binaural, 0, 0);
        }
    }
}
