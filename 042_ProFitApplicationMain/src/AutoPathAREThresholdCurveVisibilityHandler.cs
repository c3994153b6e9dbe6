/*
 * Fixed visibility: only the threshold curve is reported visible, and loud, soft, average, max
 * output and multicurve input stimulus are reported hidden. The values never change and this class
 * never calls FireVisibleChanged, so a manager reads them once per refresh, and Dispose has
 * nothing to release.
 */
namespace ProFit.Application.Main
{
    class AutoPathAREThresholdCurveVisibilityHandler : CurveVisibilityHandler
    {
        public AutoPathAREThresholdCurveVisibilityHandler()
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
            get { return false; }
        }
        public override bool MaxOutputVisible
        {
            get { return false; }
        }
        public override bool ThresholdVisible
        {
            get { return true; }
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
