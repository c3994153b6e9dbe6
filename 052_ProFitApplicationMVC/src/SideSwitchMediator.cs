/*
 * Captures a request to switch the side being fitted and decides whether a mediator takes it over.
 * SideSwitchMemento holds the supported, current and clicked sides plus both side contexts, and a
 * mediator holding it reports through IsMediationManaged whether it handles the switch and builds
 * a SwitchResult in ManageSideSwitch. The base mediator never handles a switch and returns null,
 * leaving the rules to subclasses.
 */
using ProFit.Framework.Components;

namespace ProFit.Application.MVC
{
    public class SideSwitchMemento
    {
        public ISideFittingContext _RightContext = null;
        public ISideFittingContext _LeftContext = null;
        public FittingSide _SupportedSide = FittingSide.None;
        public FittingSide _CurrentSide = FittingSide.None;
        public FittingSide _ClickedSide = FittingSide.None;

        public SideSwitchMemento(FittingSide supportedSide, FittingSide currentSide, FittingSide clickedSide, ISideFittingContext rightContext, ISideFittingContext leftContext)
        {
            _SupportedSide = supportedSide;
            _CurrentSide = currentSide;
            _ClickedSide = clickedSide;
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
    public class SideSwitchMediator
    {
        /// <summary>
        /// Stays null after the parameterless constructor until Memento is set.
        /// </summary>
        protected SideSwitchMemento _Memento = null;

        public SideSwitchMediator(SideSwitchMemento memento)
        {
            _Memento = memento;
        }
        public SideSwitchMediator() { }

        public SideSwitchMemento Memento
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
        /// Default for the base class: a plain side mediator never takes over a switch.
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
        public virtual SwitchResult ManageSideSwitch()
        {
            return null;
        }
    }
}
