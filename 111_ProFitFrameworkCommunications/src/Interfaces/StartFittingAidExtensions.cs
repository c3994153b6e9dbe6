/*
 * Helpers over a left/right pair of start-fitting aids: one writes an info log block describing a
 * continuation fitting, the other fills each aid's missing other-side serial number from its
 * partner.
 */
using PRINOZO.Common.Logging;
using ProFit.Framework.Components;
using ProFit.Framework.Utils;


// ReSharper disable once CheckNamespace
namespace ProFit.Framework.Communications.Interfaces
{
    public static class StartFittingAidExtensions
    {
        public static void LogContinuationFitting(this IReadOnlyPair<IStartFittingAid> aids, FittingType originalFittingType, FittingType fittingType, IProgrammerInformation programmerInformation, IBasicLog log = null)
        {
            // Without a supplied log, a logger named after this class is used.
            log = log ?? BasicLogManager.GetLogger(nameof(StartFittingAidExtensions));
            // The lines appended below go into the block created here, which is disposed when the
            // using ends.
            using (var log2 = log.CreateBlock(LogLevel.Info, log.MakeSummaryString("Starting " + fittingType.ToActionString() + " (Continuation)")))
            {
                log2.AppendLine("Continuing From: " + originalFittingType.ToActionString());
                log2.AppendLine("Programmer: " + programmerInformation.InvariantName);

                // Only the sides the pair supports are logged, one serial number line each.
                aids.SupportedSide.DoForApplicableSides(side => log2.AppendLine($"{side}: S/N {aids[side.ToSide()].SerialNumber}"));
            }
        }

        public static void PopulateOtherSideSerialNumber(this IReadOnlyPair<IStartFittingAid> aids)
        {
            aids.ForEachSide((sfa, side) =>
            {
                // A non-empty value is kept; only null or empty is replaced, and if the other
                // side's aid is null the value stays null.
                if (string.IsNullOrEmpty(sfa.OtherSideSerialNumber))
                {
                    sfa.OtherSideSerialNumber = aids[side.OtherSide()]?.SerialNumber;
                }
            });
        }
    }
}
