/*
 * Declares an internal class that has no fields, properties or methods.
 */
namespace PRINOZO.FCP.ProgrammerSDK.BLE.Framework
{
    internal class BLEProgrammerConfiguration
    {
    }
}
