/*
 * Writes an information-level log block recording that a fitting is continuing from an earlier
 * fitting type, with the programmer's invariant name and each applicable side's serial number.
 */
using ProFit.Framework.Components;
using PRINOZO.App.HearingAid;
using PRINOZO.Common.Logging;

namespace ProFit.Framework.Communications.Interfaces
{
    public static class IStartFittingAidExtensions
    {
        public static void LogContinuationFitting(this IReadOnlyPair<IStartFittingAid> aids, FittingType originalFittingType, FittingType fittingType, IProgrammerInformation programmerInformation, IBasicLog log = null)
        {
            // Falls back to a logger named after this class when the caller passes none.
            log = log ?? BasicLogManager.GetLogger(nameof(IStartFittingAidExtensions));
            using (var loggingBlock = log.CreateBlock(LogLevel.Information, log.MakeSummaryString("Starting " + fittingType.ToActionString() + " (Continuation)")))
            {
                loggingBlock.AppendLine("Continuing From: " + originalFittingType.ToActionString());
                loggingBlock.AppendLine("Programmer: " + programmerInformation.InvariantName);
                // Adds one serial-number line for each side that DoForApplicableSides yields from
                // the pair's supported side setting.
                aids.SupportedSide.DoForApplicableSides(side =>
                {
                    loggingBlock.AppendLine(side + ": S/N " + aids[side.ToSide()].SerialNumber);
                });
            }
        }
    }
}
