/*
 * Three firmware kinds with fixed values 0 to 2.
 */
using System.Reflection;

namespace PRINOZO.TeldeLia.Definition.ProductStructures
{
    [Obfuscation(Exclude = true)]
    public enum Firmware
    {
        Roxo = 0,
        Galteto = 1,
        Tesla = 2
    }
}
