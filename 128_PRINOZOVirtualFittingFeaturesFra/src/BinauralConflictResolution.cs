using PRINOZO.VirtualFitting.Features.Framework.Adjustments;
using PRINOZO.Common.Extensions.System;

namespace PRINOZO.VirtualFitting.Features.Framework
{
    /// <summary>
    /// Gives a precedence to one adjustment's position over another's
    /// </summary>
    /// <remarks>Design Choice: It was chosen to make this a static class to emphasize its stateless nature.
    /// Since it accepts Adjustments as arguments and changes their properties it might be tempting
    /// to make this a class that takes the two adjustments as constructor arguments. However,
    /// this comes with a cost: If the adjustments are created in code that is run on a different
    /// thread than the call to SynchronizeBinauralAdjustments, then the object could be shared across
    /// threads (in mono i.e. on the Android device). Then, if these adjustments are held
    /// in ViewModels that are used for an UI event handling SynchronizeBinauralAdjustments,
    /// a potential event handling from the UI-thread could be executed at the same time from a
    /// different threads than the one that created the objects. By making the Adjustments method
    /// parameters, on the other hand, we can always register the handling on the right thread:
    /// whatever thread the method is called on. (if UI handling and Adjustment creation occur on the
    /// same thread everything is fine)
    /// </remarks>
    public static class BinauralConflictResolution
    {
        /// <summary>
        /// If the two sides disagree and the other side already holds the preferred position, the
        /// own side is moved to match it. Otherwise nothing changes, so neither side is ever pulled
        /// away from the preferred position.
        /// </summary>
        public static void SynchronizeBinauralAdjustments(
            IAdjustment<bool> ownSideAdjustment,
            IAdjustment<bool> otherSideAdjustment,
            bool preferredPosition
        )
        {
            ownSideAdjustment.ThrowIfNull(nameof(ownSideAdjustment));
            otherSideAdjustment.ThrowIfNull(nameof(otherSideAdjustment));

            // When both sides agree, nothing is done. Likewise when only the own side holds the
            // preferred position, that side is kept and the other side is left for its own call.
            if (ownSideAdjustment.Position != otherSideAdjustment.Position && otherSideAdjustment.Position == preferredPosition)
            {
                ownSideAdjustment.Position = preferredPosition;
            }
        }
    }
}
