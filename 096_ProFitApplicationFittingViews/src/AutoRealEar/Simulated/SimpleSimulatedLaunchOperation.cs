using ProFit.Application.FittingViews.AutoRealEar;

namespace ProFit.Application.FittingViews.AutoRealEar.Simulated
{
    /// <summary>
    /// A simple simulated REM tool launch operation.</p>
    /// 
    /// Immediately updates the simple REM tool instance to connected.</p>
    /// </summary>
    public class SimpleSimulatedLaunchOperation : SimpleSimulatedRemOperation
    {
        public SimpleSimulatedLaunchOperation(SimpleSimulatedRemTool tool) : base(tool)
        {
        }

        public override RemOperationType Operation => RemOperationType.Launch;

        /// <summary>
        /// Connects synchronously and completes in the same call, so there is no stopping phase.
        /// </summary>
        protected override void OnStart()
        {
            this.Tool.Launch();
            this.SetComplete();
        }
    }
}
