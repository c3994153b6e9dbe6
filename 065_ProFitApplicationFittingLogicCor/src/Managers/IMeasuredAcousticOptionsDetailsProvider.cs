namespace ProFit.Application.FittingLogicCore.Managers
{
    /// <summary>
    /// An interface that contain all the methods to check the measured status of an acoustic options.
    /// </summary>
    public interface IMeasuredAcousticOptionsDetailsProvider
    {
        /// <summary>
        /// A bool method to check if selected earbud is measured, if measurment data is available in the device.
        /// </summary>
        /// <returns>bool true/false</returns>
        bool IsSelectedEarbudMeasured();

        /// <summary>
        /// A bool method to check if selected vent is measured, if measurment data is available in the device.
        /// </summary>
        /// <returns>bool true/false</returns>
        bool IsSelectedVentMeasured();
    }
}
