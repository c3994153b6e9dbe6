/*
 * Product family groups with fixed values; no member has the value 2.
 */
using System.Reflection;

namespace PRINOZO.TeldeLia.Definition.ProductStructures
{
    [Obfuscation(Exclude = true)]
    public enum ProductFamilyGroup
    {
        Destiny = 0,
        RenoRIC = 1,
        Topaz = 3,
        Opal = 4
    }
}
