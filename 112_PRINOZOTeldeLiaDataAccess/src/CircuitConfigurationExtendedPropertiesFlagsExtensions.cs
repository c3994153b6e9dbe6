/*
 * Tests whether a flags value contains a given flag, but first throws NotImplementedException for
 * any value numerically above InwardFacingMic.
 */
namespace PRINOZO.TeldeLia.DataAccess
{
    internal static class CircuitConfigurationExtendedPropertiesFlagsExtensions
    {
        public static bool HasExtendedProperty(this CircuitConfigurationExtendedPropertiesFlags flags, CircuitConfigurationExtendedPropertiesFlags property)
        {
            if (flags > CircuitConfigurationExtendedPropertiesFlags.InwardFacingMic)
            {
                throw new System.NotImplementedException("A new extended property has been added in Melverex and assigned to a circuit configuration that has not yet been added to the CircuitConfigurationExtendedPropertiesFlags enum.");
            }
            // True only when every bit of property is also set in flags; for example, flags 0b0110
            // with property 0b0100 masks to 0b0100, which equals property, so the result is true.
            return (flags & property) == property;
        }
    }
}
