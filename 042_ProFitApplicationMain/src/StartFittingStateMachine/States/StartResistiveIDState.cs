using System.Linq;
using System.Threading.Tasks;
using PRINOZO.TeldeLia.Definition.ProductStructures;

namespace ProFit.Application.Main.StartFittingStateMachine.States
{
    /// <summary>
    /// State for setup before device reads.
    /// </summary>
    public class StartResistiveIDState : StartFittingStateBase
    {
        /// <summary>
        ///  Creates a new <see cref="StartResistiveIDState"/>.
        /// </summary>
        public StartResistiveIDState(IStartFittingStateMachine stateMachine) : base(stateMachine)
        {
        }

        /// <inheritdoc/>
        public override Task<StartFittingStateBase> EnterAsync()
        {
            // Start listening for receiver change for all new devices as they are being added.
            foreach (var model in StateMachine.ActiveDeviceModels.Where(x => x.VirtualHearingAid?.HearingAidConfiguration.ShellCode == ShellCode.Hanley))
            {
                // Only Hanley shell aids listen for receiver changes; aids with no virtual hearing
                // aid are skipped.
                model.StartListeningForReceiverChange();
            }

            // Resistive fittings skip the acoustic option check and go straight to the fitting
            // formula conflict check.
            return Task.FromResult(
                 StateMachine.FittingType is ProFit.Framework.Communications.FittingType.Resistive ?
                    (StartFittingStateBase)StateMachine.StateFactory.CreateStartFittingState<CheckForFittingFormulaConflictState>() :
                    (StartFittingStateBase)StateMachine.StateFactory.CreateStartFittingState<CheckForAcousticOptionState>());
        }
    }
}
