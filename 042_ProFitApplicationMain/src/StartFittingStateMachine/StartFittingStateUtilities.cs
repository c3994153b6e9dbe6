using System.Globalization;
using System.Text;
using PRINOZO.FCP.Programmers;
using ProFit.Application.Main.StartFittingStateMachine.States;
using ProFit.Framework.Components;
using ProFit.Framework.Utils;

namespace ProFit.Application.Main.StartFittingStateMachine
{
    /// <summary>
    /// Class providing overarching start fitting utility methods.
    /// </summary>
    public static class StartFittingStateUtilities
    {
        /// <summary>
        /// Displays the terminate fitting due to incomplete read error.
        /// </summary>
        /// <param name="state">The state machine's current state.</param>
        /// <param name="side">The fitting side.</param>
        public static void DisplayTerminatingFittingDueToIncompleteReadError(StartFittingStateBase state, FittingSide side)
        {
            // Both sides collapses to the right side, which selects the text variants for fitting
            // right or both sides.
            side = side == FittingSide.Binaural ? FittingSide.Right : side;
            var programmerType = state.CommunicationsManager.ProgrammerModel.ProgrammerInformation.ProgrammerType;
            var terminateFittingText = StartFittingStateUtilities.GetTerminateFittingText(side, programmerType);

            state.CommUI.ShowErrorMessage(
                terminateFittingText,
                null);
        }

        /// <summary>
        /// Gets the terminate fitting text which changes depending on the programmer type.
        /// </summary>
        /// <param name="side">The fitting side.</param>
        /// <param name="programmerType">The type of the programmer.</param>
        /// <returns>A string which is used to inform the user about termination of fitting.</returns>
        private static string GetTerminateFittingText(FittingSide side, ProgrammerType programmerType)
        {
            string terminateFittingText;
            // Wired programmers get one cable message; all others get a restart message followed
            // by numbered steps.
            if (programmerType.IsWiredProgrammer())
            {
                terminateFittingText = side == FittingSide.Right
                    ? UITranslator.GetString(ProFitStringEnums.ProFitStringKeys.MessageTerminateFittingCheckCable)
                    : UITranslator.GetString(ProFitStringEnums.ProFitStringKeys.MessageTerminateCheckCable);
            }
            else
            {
                var sb = new StringBuilder();
                sb.AppendLine(side == FittingSide.Right
                    ? UITranslator.GetString(ProFitStringEnums.ProFitStringKeys.MessageTerminateFittingRestartProgram)
                    : UITranslator.GetString(ProFitStringEnums.ProFitStringKeys.MessageTerminateRestartProgram));
                sb.AppendLine();

                AddNumberedListItem(sb, 1, ProFitStringEnums.ProFitStringKeys.MessagePressOnButton);
                AddNumberedListItem(sb, 2, ProFitStringEnums.ProFitStringKeys.MsgRcCheckConnectionToBus);

                // Steps 1 and 2 are shared; step 3, and step 4 for BLE only, depend on the
                // programmer type.
                if (programmerType.IsBleProgrammer())
                {
                    AddNumberedListItem(sb, 3, ProFitStringEnums.ProFitStringKeys.MsgEnsureHaIsRedwhiteRingFlashing);
                    AddNumberedListItem(sb, 4, ProFitStringEnums.ProFitStringKeys.MsgEnsurePeakDeviceIsCloseHa);
                }
                else if (programmerType.IsWiredProgrammer())
                {
                    AddNumberedListItem(sb, 3, ProFitStringEnums.ProFitStringKeys.MsgEarboxAlignBothButtons);
                }
                else
                {
                    AddNumberedListItem(sb, 3, ProFitStringEnums.ProFitStringKeys.MsgEnsurePeakDeviceIsCloseHa);
                }

                // Trim removes the line break added by the last AppendLine.
                terminateFittingText = sb.ToString().Trim();
            }

            return terminateFittingText;
        }

        /// <summary>
        /// Adds a sequential item to a list.
        /// </summary>
        /// <param name="stringBuilder">The string builder.</param>
        /// <param name="number">The item number.</param>
        /// <param name="textKey">The text key.</param>
        private static void AddNumberedListItem(StringBuilder stringBuilder, int number, ProFitStringEnums.ProFitStringKeys textKey)
        {
            // Makes lines such as "\t1. text", with the number formatted in the current culture.
            stringBuilder.Append("\t");
            stringBuilder.Append(number.ToString(CultureInfo.CurrentCulture));
            stringBuilder.Append(". ");
            stringBuilder.AppendLine(UITranslator.GetString(textKey));
        }
    }
}
