namespace PRINOZO.FCP.FirmwareServices.RealTimeData
{
    /// <summary>
    /// Starts real-time data reading sessions on a device.
    /// </summary>
    public interface IRealTimeDataProvider
    {
        IRealTimeDataReader BeginReading();
    }
}
