/*
 * Runs the same-scheme mirroring of indicator style and exposes, through
 * IIndicatorStyleMirrorRule, a flag that is true only while that mirroring is in progress.
 */
namespace PRINOZO.VirtualFitting.Features.Indicators.Implementation.Rules
{
    using PRINOZO.VirtualFitting.Features.Framework.Adjustments;
    using PRINOZO.VirtualFitting.Features.Framework.MirrorChangesSuppression;

    public class MirrorIndicatorStyleForSameSchemeRule : MirrorPositionForSameSchemeRule<IndicatorStyle>, IIndicatorStyleMirrorRule
    {
        /// <summary>
        /// True only for the duration of Apply. Callers can read it through the interface while a
        /// mirrored style change is being written to the other side.
        /// </summary>
        public bool IsIndicatorStyleMirrorRunning { get; private set; }

        public MirrorIndicatorStyleForSameSchemeRule(IAdjustment<IndicatorVolumeControlScheme> volumeControlSchemeAdjustment, IAdjustment<IndicatorVolumeControlScheme> otherSideVolumeControlSchemeAdjustment, IMirrorChangesSuppressor mirrorChangesSuppressor) : base(volumeControlSchemeAdjustment, otherSideVolumeControlSchemeAdjustment, mirrorChangesSuppressor)
        {
        }

        public override void Apply(IReadOnlyAdjustment<IndicatorStyle> changingAdjustment, PositionChangedEventArgs<IndicatorStyle> positionChangeInfo, IAdjustment<IndicatorStyle> affectedAdjustment)
        {
            this.IsIndicatorStyleMirrorRunning = true;

            try
            {
                base.Apply(changingAdjustment, positionChangeInfo, affectedAdjustment);
            }
            finally
            {
                // Reset in finally, so an exception from the base rule cannot leave the flag at
                // true.
                this.IsIndicatorStyleMirrorRunning = false;
            }
        }
    }
}
