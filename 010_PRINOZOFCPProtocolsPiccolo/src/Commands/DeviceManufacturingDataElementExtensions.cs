/*
 * Tells whether a manufacturing data element is an even value from 1192 through 1238, which gives
 * 24 accepted elements.
 */
namespace PRINOZO.FCP.Protocols.Piccolo.Commands
{
    public static class DeviceManufacturingDataElementExtensions
    {
        public static bool IsAdcOffsetTrim(this DeviceManufacturingDataElement value)
        {
            var retVal = (ushort) value;
            return retVal >= 1192
                && retVal <= 1238
                && retVal % 2 == 0;
        }
    }
}
