/*
 * Receiver makers: Sonion is 0, the default, and Knowles is 1.
 */
namespace PRINOZO.TeldeLia.Definition.ProductStructures
{
    public enum ReceiverManufacturer
    {
        Sonion = 0,
        Knowles = 1
    }
}
