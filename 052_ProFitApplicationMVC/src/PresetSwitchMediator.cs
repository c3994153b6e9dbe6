/*
 * Resolves a click on a preset while fitting, choosing which side or sides to switch to and which
 * preset index each side gets. A PresetSwitchMemento holds the request: the supported side, the
 * current side, the clicked preset's side and index, and both side contexts. A mediator holding
 * that memento reports through IsMediationManaged whether its rule applies and builds a
 * SwitchResult in ManagePresetSwitch. The base mediator never applies and returns null. Each
 * subclass applies only when the current side is Binaural. Two of the subclasses build their
 * result without rechecking their condition, so IsMediationManaged is meant to be asked first.
 */
using System;
using ProFit.Framework.Components;

namespace ProFit.Application.MVC
{
    public class PresetSwitchMediator
    {
        /// <summary>
        /// Shared with subclasses, which read its fields directly; after the parameterless
        /// constructor it stays null until Memento is set, and subclass members dereference it
        /// without a check.
        /// </summary>
        protected PresetSwitchMemento _Memento = null;

        public PresetSwitchMediator(PresetSwitchMemento memento)
        {
            _Memento = memento;
        }

        public PresetSwitchMediator() { }

        public PresetSwitchMemento Memento
        {
            get
            {
                return _Memento;
            }
            set
            {
                _Memento = value;
            }
        }

        /// <summary>
        /// Default for the base class: a plain mediator never takes over a switch.
        /// </summary>
        public virtual bool IsMediationManaged
        {
            get
            {
                return false;
            }
        }

        /// <summary>
        /// Returns null here, so a result is only meaningful from a subclass whose
        /// IsMediationManaged returned true.
        /// </summary>
        public virtual SwitchResult ManagePresetSwitch()
        {
            return null;
        }
    }

    /// <summary>
    /// Snapshot of one preset click; its fields are public and read directly by the mediators.
    /// </summary>
    public class PresetSwitchMemento
    {
        public ISideFittingContext _RightContext = null;
        public ISideFittingContext _LeftContext = null;
        public FittingSide _SupportedSide = FittingSide.None;
        public FittingSide _CurrentSide = FittingSide.None;
        public FittingSide _ClickedPresetSide = FittingSide.None;
        /// <summary>
        /// -1 holds until the constructor stores the clicked index.
        /// </summary>
        public int _ClickedPresetIndex = -1;

        public PresetSwitchMemento(FittingSide supportedSide, FittingSide currentSide, FittingSide clickedPresetSide,
                                      int clickedPresetIndex, ISideFittingContext rightContext, ISideFittingContext leftContext)
        {
            _SupportedSide = supportedSide;
            _CurrentSide = currentSide;
            _ClickedPresetSide = clickedPresetSide;
            _ClickedPresetIndex = clickedPresetIndex;

            _RightContext = rightContext;
            _LeftContext = leftContext;
        }


        /// <summary>
        /// Right and Left map to their contexts; any other side, such as None or Binaural, gives
        /// null.
        /// </summary>
        public ISideFittingContext GetContext(FittingSide side)
        {
            switch (side)
            {
                case FittingSide.Right:
                    return _RightContext;

                case FittingSide.Left:
                    return _LeftContext;
            }
            return null;
        }
    }

    /// <summary>
    /// Applies to a binaural click on a preset index that neither side shows and neither side has
    /// enabled.
    /// </summary>
    public class AllowBothSidesToBeDisabledPresetSwitchMediator : PresetSwitchMediator
    {
        public AllowBothSidesToBeDisabledPresetSwitchMediator(PresetSwitchMemento memento)
        {
            _Memento = memento;
        }
        public AllowBothSidesToBeDisabledPresetSwitchMediator() { }

        public override bool IsMediationManaged
        {
            get
            {
                // All five checks must hold, and both contexts are dereferenced, so the memento
                // needs both contexts set. For example, index 4 applies only if it is invisible
                // and disabled on both left and right.
                return (_Memento._CurrentSide == FittingSide.Binaural
                    && (!_Memento._LeftContext.ContainsVisiblePresetIndex(_Memento._ClickedPresetIndex))
                    && (!_Memento._RightContext.ContainsVisiblePresetIndex(_Memento._ClickedPresetIndex))
                    && (!_Memento._LeftContext.IsPresetAtIndexEnabled(_Memento._ClickedPresetIndex))
                    && (!_Memento._RightContext.IsPresetAtIndexEnabled(_Memento._ClickedPresetIndex)));
            }
        }

        public override SwitchResult ManagePresetSwitch()
        {
            // Stays binaural and gives both sides the clicked index, even though neither side has
            // that preset enabled.
            return new SwitchResult(FittingSide.Binaural,
                               _Memento._ClickedPresetIndex,
                               _Memento._ClickedPresetIndex);
        }
    }

    /// <summary>
    /// Applies to a binaural click on a preset that the opposite ear does not show.
    /// </summary>
    public class UnavailablePresetForcesMonauralSwitchMediator : PresetSwitchMediator
    {
        public UnavailablePresetForcesMonauralSwitchMediator(PresetSwitchMemento memento)
        {
            _Memento = memento;
        }
        public UnavailablePresetForcesMonauralSwitchMediator() { }

        /// <summary>
        /// A right click checks the left context and a left click checks the right; any other
        /// clicked side counts as available, so the mediator does not apply.
        /// </summary>
        private Boolean IsOppositeEarSidePresetUnavailable
        {
            get
            {
                ISideFittingContext context = null;

                switch (_Memento._ClickedPresetSide)
                {
                    case FittingSide.Right:
                        context = _Memento._LeftContext;
                        break;

                    case FittingSide.Left:
                        context = _Memento._RightContext;
                        break;

                    default:
                        return false;
                }

                return !(context.ContainsVisiblePresetIndex(_Memento._ClickedPresetIndex) == true);
            }
        }

        public override bool IsMediationManaged
        {
            get
            {
                if ((_Memento._CurrentSide == FittingSide.Binaural)
                    && IsOppositeEarSidePresetUnavailable)
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }
        }

        /// <summary>
        /// Any clicked side other than Right or Left leaves both indices at -1.
        /// </summary>
        public override SwitchResult ManagePresetSwitch()
        {
            int leftPresetIndex = -1;
            int rightPresetIndex = -1;

            switch (_Memento._ClickedPresetSide)
            {
                case FittingSide.Right:

                    leftPresetIndex = _Memento._ClickedPresetIndex;
                    rightPresetIndex = _Memento._LeftContext.CurrentPresetIndex;
                    break;

                case FittingSide.Left:

                    leftPresetIndex = _Memento._RightContext.CurrentPresetIndex;
                    rightPresetIndex = _Memento._ClickedPresetIndex;
                    break;

                default:

                    break;
            }

            // The result moves to the clicked side alone rather than staying binaural.
            return new SwitchResult(_Memento._ClickedPresetSide,
                leftPresetIndex,
                rightPresetIndex);
        }
    }

    /// <summary>
    /// Applies to a binaural click on a preset that is enabled on exactly one side.
    /// </summary>
    public class DisabledEnvironmentForcesMonauralSwitchMediator : PresetSwitchMediator
    {
        public DisabledEnvironmentForcesMonauralSwitchMediator(PresetSwitchMemento memento)
        {
            _Memento = memento;
        }
        public DisabledEnvironmentForcesMonauralSwitchMediator() { }

        private Boolean IsRightEnabled()
        {
            return _Memento._RightContext.IsPresetAtIndexEnabled(_Memento._ClickedPresetIndex);
        }

        private Boolean IsLeftEnabled()
        {
            return _Memento._LeftContext.IsPresetAtIndexEnabled(_Memento._ClickedPresetIndex);
        }

        public override bool IsMediationManaged
        {
            get
            {
                // Unequal enabled states mean exactly one side is enabled; if both sides are
                // enabled or both are disabled, the mediator does not apply.
                return (_Memento._CurrentSide == FittingSide.Binaural
                    && (IsLeftEnabled() != IsRightEnabled()));
            }
        }

        public override SwitchResult ManagePresetSwitch()
        {
            // Starts from the current side, so the side is unchanged whenever the condition below
            // fails.
            FittingSide switchToSide = _Memento._CurrentSide;

            if ((_Memento._CurrentSide == FittingSide.Binaural)
                && (IsLeftEnabled() != IsRightEnabled()))
            {
                // Example: left enabled and right disabled gives Left; the reverse gives Right.
                switchToSide = IsLeftEnabled() ? FittingSide.Left : FittingSide.Right;
            }

            // Both index slots carry the clicked index whichever side is chosen.
            return new SwitchResult(switchToSide,
                               _Memento._ClickedPresetIndex,
                               _Memento._ClickedPresetIndex);

        }
    }
}
