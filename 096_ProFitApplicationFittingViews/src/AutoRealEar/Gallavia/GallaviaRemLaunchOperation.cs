
/*
 * OnStart launches the Gallavia tool, sets its client and checks REM calibration, in that order.
 * Completion is signalled only after all three calls return.
 */
namespace ProFit.Application.FittingViews.AutoRealEar.Gallavia
{
    public class GallaviaRemLaunchOperation : GallaviaRemOperation, IRemOperation
    {
        #region Constructor
        public GallaviaRemLaunchOperation(GallaviaRemTool tool)
            : base(tool)
        {
        }
        #endregion
        #region IRemOperation
        public override RemOperationType Operation { get { return RemOperationType.Launch; } }
        #endregion

        #region RemOperation
        protected override void OnStart()
        {
            // Start operation...
            Tool.Launch();
            Tool.SetClient();

            // Check REM calibration
            Tool.CheckCalibration();

            // Signal operation complete
            SetComplete();
        }
        #endregion
    }
}
