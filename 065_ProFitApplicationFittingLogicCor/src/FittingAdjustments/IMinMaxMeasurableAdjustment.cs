namespace ProFit.Application.FittingLogicCore.FittingAdjustments
{
    /// <summary>
    /// An adjustment with a min and max used for performing measurements 
    /// </summary>
    public interface IMinMaxMeasurableAdjustment
    {
        /// <summary>
        /// method for setting this adjustment to the max value
        /// </summary>
        void SetToMax();

        /// <summary>
        /// method for setting this adjustment to the min value
        /// </summary>
        void SetToMin();       
    }
}
