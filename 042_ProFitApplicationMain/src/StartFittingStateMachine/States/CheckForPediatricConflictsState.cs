/*
 * Resolves conflicts between the patient age group stored on each instrument and the age group
 * reported by the office system before a fitting starts. If a default birthdate is in use and any
 * side holds a non-adult group, the user is asked to reset it to Adult, and declining cancels the
 * fitting. The office system's group is then written to all fitted sides. Sides that were
 * pediatric with a different group are collected so the user can be offered best-fit for them
 * through state-machine flags. Unless the user declines the reset, control moves on to
 * CreateFittingConditionsState.
 */
using System.Linq;
using System.Threading.Tasks;
using PRINOZO.Common.Logging;
using PRINOZO.VirtualFitting.ComponentFramework.Data;
using PRINOZO.VirtualFitting.Features.PatientInfo;
using ProFit.Framework.Communications;
using ProFit.Framework.Components;


namespace ProFit.Application.Main.StartFittingStateMachine.States
{
    using PRINOZO.Common.ComponentFramework.Data;

    public class CheckForPediatricConflictsState : StartFittingStateBase
    {
        public CheckForPediatricConflictsState(IStartFittingStateMachine stateMachine)
            : base(stateMachine)
        {
        }

        public override Task<StartFittingStateBase> EnterAsync()
        {
            // A result of FittingSide.None means no side needs clearing, so no prompt is shown.
            var sideToUpdate = this.CheckIfNeedToClearPatientAgeGroup(this.StateMachine.FittingSide);

            if (sideToUpdate != FittingSide.None)
            {
                var userAcceptsDataClear = CommUI.PromptToClearPediatricGroup(sideToUpdate);

                if (userAcceptsDataClear)
                {
                    // Accepting resets the whole FittingSide to Adult, not only the pediatric
                    // sides found above. After that, IsPediatric is false for those sides, so the
                    // query below collects none of them.
                    this.SetInstrumentPatientAgeGroup(this.StateMachine.FittingSide, PatientAgeGroup.Adult);
                }
                else
                {
                    return Task.FromResult((StartFittingStateBase)new CancelFittingState(this.StateMachine));
                }
            }

            var officeSystemPatientAgeGroup = CommUI.OfficeSystemPediatricGroup;

            var sideAutoPathOnly = FittingSide.None;

            // The side set starts at None and merges, via AddSide, each side whose feature is
            // non-adult and differs from the office group. It must read the stored age group
            // before the overwrite below, or no difference could be seen.
            sideAutoPathOnly = this.StateMachine.FittingSide.GetSingleDormerex2SideIterator()
                                   .Select(side => new { side, piFeature = this.GetPatientInformationFeature(side.ToFittingSide()) })
                                   .Where(a => IsPediatric(a.piFeature) && !Equals(a.piFeature.PatientAgeGroup, officeSystemPatientAgeGroup))
                                   .Select(a => a.side)
                                   .Aggregate(
                                       sideAutoPathOnly,
                                       (current, side) =>
                                           {
                                               return current = current.AddSide(side);
                                           });

            // The office system's group is written whether or not the clear prompt ran.
            this.SetInstrumentPatientAgeGroup(this.StateMachine.FittingSide, officeSystemPatientAgeGroup);

            // The short-circuit means the launch prompt appears only when at least one side
            // changed pediatric group.
            if (sideAutoPathOnly != FittingSide.None && CommUI.PromptToLaunchAutoPathForNewPediatricGroup(officeSystemPatientAgeGroup))
            {
                // Binaural sets both best-fit flags below; a single side sets only its own flag.
                if (sideAutoPathOnly == FittingSide.Binaural || sideAutoPathOnly == FittingSide.Left)
                {
                    this.StateMachine.Flags.Add(StartFittingStateSignals.ApplyBestFitLeft);
                }

                if (sideAutoPathOnly == FittingSide.Binaural || sideAutoPathOnly == FittingSide.Right)
                {
                    this.StateMachine.Flags.Add(StartFittingStateSignals.ApplyBestFitRight);
                }
            }

            return Task.FromResult((StartFittingStateBase)this.StateMachine.StateFactory.CreateStartFittingState<CreateFittingConditionsState>());
        }

        /// <summary>
        /// Returns None without inspecting any instrument when the default birthdate is not in use,
        /// so only a default birthdate can trigger the reset prompt.
        /// </summary>
        private FittingSide CheckIfNeedToClearPatientAgeGroup(FittingSide fittingSide)
        {
            var sideToUpdate = FittingSide.None;

            if (CommUI.IsUsingDefaultBirthdate)
            {
                sideToUpdate = fittingSide.GetSingleDormerex2SideIterator()
                    .Select(side => new { side, piFeature = this.GetPatientInformationFeature(side.ToFittingSide()) })
                    .Where(a => IsPediatric(a.piFeature))
                    .Select(a => a.side)
                    .Aggregate(
                        sideToUpdate,
                        (current, side) =>
                        {
                            return current = current.AddSide(side);
                        });
            }

            return sideToUpdate;
        }

        private void SetInstrumentPatientAgeGroup(FittingSide fittingSide, PatientAgeGroup patientAgeGroup)
        {
            // Sides whose patient information feature is null are skipped silently.
            foreach (var singleSide in fittingSide.GetSingleSideIterator())
            {
                var patientInformationFeature = this.GetPatientInformationFeature(singleSide);
                if (patientInformationFeature != null)
                {
                    patientInformationFeature.PatientAgeGroup = patientAgeGroup;
                }
            }
        }

        private IPatientInformationFeature GetPatientInformationFeature(FittingSide side)
        {
            // The null-conditional chain yields null when the device model or its virtual hearing
            // aid is null, so callers must handle a null feature.
            return this.StateMachine.ActiveDeviceModels[side]?.VirtualHearingAid?.GetComponent<IPatientInformationFeature>();
        }

        private static bool IsPediatric(IPatientInformationFeature piFeature)
        {
            // A missing feature counts as not pediatric; any group other than Adult counts as
            // pediatric.
            return piFeature != null && !Equals(piFeature.PatientAgeGroup, PatientAgeGroup.Adult);
        }
    }
}
