/*
 * Handles a side switch when the current preset is disabled on both sides. The switch becomes
 * binaural, and both sides are given the preset index currently selected on the source side.
 */
using ProFit.Framework.Components;

using FittingSide = ProFit.Framework.Components.FittingSide;

namespace ProFit.Application.MVC
{
    public class AllowBothSidesToBeDisabledMediator : SideSwitchMediator
    {
        public AllowBothSidesToBeDisabledMediator() { }

        public AllowBothSidesToBeDisabledMediator(SideSwitchMemento memento) : base(memento) { }

        public override bool IsMediationManaged
        {
            get
            {
                // True only when the left side's current preset and the right side's current
                // preset are both disabled; each side is checked at its own current index.
                return !Memento._LeftContext.IsPresetAtIndexEnabled(Memento._LeftContext.CurrentPresetIndex)
                    && !Memento._RightContext.IsPresetAtIndexEnabled(Memento._RightContext.CurrentPresetIndex);
            }
        }

        private int GetMemoryIndexFromSourceSide()
        {
            switch (Memento._CurrentSide)
            {
                case FittingSide.Right:
                    return Memento._RightContext.CurrentPresetIndex;
                case FittingSide.Left:
                    return Memento._LeftContext.CurrentPresetIndex;
            }

            // Reached when the current side is neither Left nor Right, for example Binaural.
            return -1;
        }

        public override SwitchResult ManageSideSwitch()
        {
            var index = GetMemoryIndexFromSourceSide();

            return new SwitchResult(FittingSide.Binaural, index, index);
        }
    }
}
