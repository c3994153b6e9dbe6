/*
 * Answers whether an environment change can be completed by returning
 * WasLastCapSwitchConflictAccepted, which is set from outside; the controller given at
 * construction is kept for reading the left and right fitting instruments.
 */
using ProFit.Application.FittingLogicCore;

namespace ProFit.Application.Main
{
    internal class EnvironmentChangeObserver : IEnvironmentChangeObserver
    {
        private readonly ProFitFittingController _Controller;

        internal bool IsCheckEnvironmentChangeInProgress { get; private set; }
        /// <summary>
        /// Whatever value was last stored here is the result of CanEnvironmentChangeBeCompleted.
        /// </summary>
        internal bool WasLastCapSwitchConflictAccepted { get; set; }

        public EnvironmentChangeObserver(ProFitFittingController controller)
        {
            _Controller = controller;
        }

        public bool CanEnvironmentChangeBeCompleted()
        {
            var conditionLeft = _Controller.Model.LeftFittingInstrument;
            var conditionRight = _Controller.Model.RightFittingInstrument;

            IsCheckEnvironmentChangeInProgress = true;
            IsCheckEnvironmentChangeInProgress = false;

            return WasLastCapSwitchConflictAccepted;
        }
    }
}
