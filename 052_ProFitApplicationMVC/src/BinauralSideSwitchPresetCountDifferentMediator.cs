/*
 * Handles a binaural click when the two sides show different numbers of visible presets and one
 * side's current preset index is not visible on the other side. The side that lacks the other's
 * index becomes the reference. The switch then goes binaural at the highest index at or below that
 * side's current preset that is enabled on both sides.
 */
using System.Linq;

using ProFit.Framework.Components;

namespace ProFit.Application.MVC
{
    public class BinauralSideSwitchPresetCountDifferentMediator : SideSwitchMediator
    {
        public BinauralSideSwitchPresetCountDifferentMediator()
        {
        }

        public BinauralSideSwitchPresetCountDifferentMediator(SideSwitchMemento memento) : base(memento)
        {
        }

        public override bool IsMediationManaged
        {
            get
            {
                if (Memento._ClickedSide == FittingSide.Binaural
                    && Memento._LeftContext.GetVisiblePresetIndices().Count() != Memento._RightContext.GetVisiblePresetIndices().Count())
                {
                    // Either direction counts: the left current index hidden on the right, or the
                    // right current index hidden on the left.
                    if (!Memento._RightContext.ContainsVisiblePresetIndex(Memento._LeftContext.CurrentPresetIndex) ||
                        !Memento._LeftContext.ContainsVisiblePresetIndex(Memento._RightContext.CurrentPresetIndex))
                    {
                        return true;
                    }
                }
                return false;
            }
        }

        private ISideFittingContext GetNewContext(SideSwitchMemento memento)
        {
            // The right side is checked first, so when both directions fail, the right context is
            // chosen.
            if (!Memento._RightContext.ContainsVisiblePresetIndex(Memento._LeftContext.CurrentPresetIndex))
            {
                return Memento._RightContext;
            }
            
            if (!Memento._LeftContext.ContainsVisiblePresetIndex(Memento._RightContext.CurrentPresetIndex))
            {
                return Memento._LeftContext;
            }

            return null;
        }

        public override SwitchResult ManageSideSwitch()
        {
            base.ManageSideSwitch();

            var newContext = GetNewContext(Memento);
            var inactiveContext = newContext.Side == PRINOZO.Common.ComponentFramework.Data.Side.Left 
                ? Memento._RightContext
                : Memento._LeftContext;

            var left = -1;
            var right = -1;

            // Scans downward from the reference side's current index. For example, with a current
            // index of 3, index 3 disabled on the other side and index 2 enabled on both, left and
            // right both become 2. If no index down to 0 qualifies, both stay -1.
            for (var i = newContext.CurrentPresetIndex; i >= 0; i--)
            {
                if (newContext.IsPresetAtIndexEnabled(i) && inactiveContext.IsPresetAtIndexEnabled(i))
                {
                    left = i;
                    right = i;
                    break;
                }
            }
            
            return new SwitchResult(FittingSide.Binaural, left, right);
        }
    }
}
