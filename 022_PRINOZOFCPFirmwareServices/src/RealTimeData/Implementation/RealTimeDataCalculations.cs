/*
 * Converts a raw input level to decibels by adding 110; for example, -45 becomes 65.
 */
namespace PRINOZO.FCP.FirmwareServices.RealTimeData.Implementation
{
    public static class RealTimeDataCalculations
    {
        public static double UnpackNegativeTuberFromS0i4f4ToDb(double data)
        {
            return data + 110;
        }
    }
}
