using ProFit.Framework.Components;
using System.Collections.Generic;

namespace ProFit.Application.MVC
{
    /// <summary>
    /// Holds the ordered mediator lists for side and preset switches and picks the first mediator
    /// that takes charge of a request, so list order sets priority.
    /// </summary>
    public class SwitchMediatorBuilder
    {
        private static SwitchMediatorBuilder _Instance;

        // Mediators that mediate the fitting console side switch action
        private List<SideSwitchMediator> _SideSwitchMediators = new List<SideSwitchMediator>();

        // Mediators that mediate the fitting console preset switch action
        private List<PresetSwitchMediator> _PresetSwitchMediators = new List<PresetSwitchMediator>();

        #region Constructors

        /// <summary>
        /// Registration order here is evaluation order; moving an entry changes which rule wins
        /// when several would manage the same request.
        /// </summary>
        private SwitchMediatorBuilder()
        {
            // Side switch mediators
            _SideSwitchMediators.Add(new BinauralSideSwitchPresetCountDifferentMediator());
            _SideSwitchMediators.Add(new AutoNonDisabledPresetSwitchMediator());
            _SideSwitchMediators.Add(new AllowBothSidesToBeDisabledMediator());

            // Preset Switch mediators
            _PresetSwitchMediators.Add(new AllowBothSidesToBeDisabledPresetSwitchMediator());
            _PresetSwitchMediators.Add(new UnavailablePresetForcesMonauralSwitchMediator());
            _PresetSwitchMediators.Add(new DisabledEnvironmentForcesMonauralSwitchMediator());
        }

        #endregion //Constructors


        public static SwitchMediatorBuilder Instance
        {
            get
            {
                // Lazy creation with no lock, so two threads reaching this at once could each
                // build an instance; callers are expected to use it from one thread.
                if (_Instance == null)
                {
                    _Instance = new SwitchMediatorBuilder();
                }

                return _Instance;
            }
        }

        #region Public Methods

        /// <summary>
        /// Loop thru the side switch mediators in order and find the first one that manages the switch request.
        /// If one is found, we will return with that mediator.  If no issues found
        /// we will return null.
        /// </summary>
        /// <param name="supportedSide">Which sides are supported in the current selected fitting mode.</param>
        /// <param name="currentSide">Current fitting side.</param>
        /// <param name="clickedSide">Side that was clicked (new side to switch to).</param>
        /// <param name="rightContext">Right ear historical context.</param>
        /// <param name="leftContext">Left ear historical context.</param>
        /// <returns>SideSwitchMediator if a mediator found an issue with the side switch request, null if no issues</returns>
        public SideSwitchMediator CreateSideSwitchMediator(FittingSide supportedSide, FittingSide currentSide, FittingSide clickedSide, SideContext rightContext, SideContext leftContext)
        {
            SideSwitchMediator mediatorManagingSwitch = null;

            SideSwitchMemento memento = new SideSwitchMemento(supportedSide, currentSide, clickedSide, rightContext, leftContext);

            foreach (var mediator in _SideSwitchMediators)
            {
                // The memento is assigned before the check because IsMediationManaged reads it;
                // mediators after a match keep any memento from an earlier request.
                mediator.Memento = memento;
                if (mediator.IsMediationManaged)
                {
                    mediatorManagingSwitch = mediator;
                    // Stopping here means later mediators never see this request, and the returned
                    // mediator still holds this memento for the caller to act on.
                    break;
                }
            }

            return mediatorManagingSwitch;
        }

        /// <summary>
        /// Drops the request state from every side mediator so no stale memento stays attached
        /// between requests.
        /// </summary>
        public void ClearSideSwitchMediators()
        {
            foreach (var mediator in _SideSwitchMediators)
            {
                mediator.Memento = null;
            }
        }

        /// <summary>
        /// Same first-match rule as the side switch: returns the first preset mediator that manages
        /// the request, or null when none does.
        /// </summary>
        public PresetSwitchMediator CreatePresetSwitchMediator(FittingSide supportedSide, FittingSide currentSide, FittingSide clickedPresetSide, int clickedPresetIndex, ISideFittingContext rightContext, ISideFittingContext leftContext)
        {
            PresetSwitchMediator mediatorManagingSwitch = null;

            PresetSwitchMemento memento = new PresetSwitchMemento(supportedSide, currentSide, clickedPresetSide, clickedPresetIndex, rightContext, leftContext);

            foreach (var mediator in _PresetSwitchMediators)
            {
                // Set before IsMediationManaged is read, since the check is made against this
                // request.
                mediator.Memento = memento;
                if (mediator.IsMediationManaged)
                {
                    mediatorManagingSwitch = mediator;
                    break;
                }
            }

            return mediatorManagingSwitch;
        }

        /// <summary>
        /// Drops the request state from every preset mediator.
        /// </summary>
        public void ClearPresetSwitchMediators()
        {
            foreach (var mediator in _PresetSwitchMediators)
            {
                mediator.Memento = null;
            }
        }

        #endregion //Public Methods

        #region Mediator Management Methods

        /// <summary>
        /// Duplicates are ignored, and added mediators go to the end, so they are checked after all
        /// existing ones.
        /// </summary>
        public void AddSideSwitchMediator(SideSwitchMediator sideSwitchMediator)
        {
            if (!_SideSwitchMediators.Contains(sideSwitchMediator))
            {
                _SideSwitchMediators.Add(sideSwitchMediator);
            }
        }

        /// <summary>
        /// Removing a mediator that is not registered does nothing.
        /// </summary>
        public void RemoveSideSwitchMediator(SideSwitchMediator sideSwitchMediator)
        {
            if (_SideSwitchMediators.Contains(sideSwitchMediator))
            {
                _SideSwitchMediators.Remove(sideSwitchMediator);
            }
        }

        public void AddPresetSwitchMediator(PresetSwitchMediator presetSwitchMediator)
        {
            if (!_PresetSwitchMediators.Contains(presetSwitchMediator))
            {
                _PresetSwitchMediators.Add(presetSwitchMediator);
            }
        }

        public void RemovePresetSwitchMediator(PresetSwitchMediator presetSwitchMediator)
        {
            if (_PresetSwitchMediators.Contains(presetSwitchMediator))
                _PresetSwitchMediators.Remove(presetSwitchMediator);
        }
        #endregion //Mediator Management Methods
    }
}
