/*
 * Fixed visibility: only the average curve is reported visible, and loud, soft, max output,
 * threshold and multicurve input stimulus are reported hidden. The values never change and this
 * class never calls FireVisibleChanged, so a manager reads them once per refresh, and Dispose has
 * nothing to release.
 */
namespace ProFit.Application.Main
{
    class AutoPathARETargetCurveVisibilityHandler : CurveVisibilityHandler
    {
        public AutoPathARETargetCurveVisibilityHandler()
        {
        }

        public override bool LoudVisible
        {
            get
            {
                return false;
            }
        }
        public override bool SoftVisible
        {
            get
            {
                return false;
            }
        }

        public override bool AverageVisible
        {
            get { return true; }
        }
        public override bool MaxOutputVisible
        {
            get { return false; }
        }
        public override bool ThresholdVisible
        {
            get { return false; }
        }

        public override bool MulticurveInputStimulusVisible
        {
            get { return false; }
        }

        public override void Dispose()
        {
        }
    }
}
