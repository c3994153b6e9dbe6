using ProFit.Framework.Components;
using ProFitStringEnums;

namespace ProFit.Application.FittingViews.AutoRealEar.Gallavia
{
    /// <summary>
    /// Succeeds only when the calibrated sides include the side being measured.
    /// </summary>
    public class GallaviaRemCalibrationOperation : GallaviaRemOperation, IRemCalibrationOperation
    {
        #region Constructor
        public GallaviaRemCalibrationOperation(GallaviaRemTool tool)
            : base(tool)
        {
        }
        #endregion
        #region IRemOperation
        public override RemOperationType Operation { get { return RemOperationType.Calibration; } }
        #endregion
        #region IRemCalibrationOperation
        #region Read-Only Properties (Parameters)
        public int MaxSoundLevel { get; private set; }
        #endregion
        #region DataReceived Event
        /// <summary>
        /// Gallavia sends no calibration data, so subscriptions are accepted and then dropped.
        /// </summary>
        public event RemCalibrationDataHandler DataReceived
        {
            add { } // Empty event for gallavia
            remove { } // Empty event for gallavia
        }
        #endregion
        /// <summary>
        /// Stored only; this class never reads it.
        /// </summary>
        public void SetParameters(int maxSoundLevel)
        {
            this.MaxSoundLevel = maxSoundLevel;
        }
        #endregion

        #region RemOperation
        protected override void OnStart()
        {
            // Check calibration
            Tool.CheckCalibration();

            // Check if we are good to fit a side
            SideHelper calibratedSides = new(Tool.SidesCalibrated);
            // With a bilateral measure side, both ears must be calibrated for the check to pass.
            if (calibratedSides.IsSideIncluded(Tool.MeasureSide))
            {
                // Signal operation completed
                SetComplete();
            }
            else
            {
                // Signal operation error
                SetError(new RemToolError(RemToolErrorType.General, UITranslator.GetString(ProFitStringKeys.AutoRealEar_TheseSideAreNotCalibrated)));
            }
        }
        #endregion
    }
}
