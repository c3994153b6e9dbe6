/*
 * Gender values, where Undetermined is an alias equal to Unknown (0).
 */
namespace PRINOZO.TeldeLia.Definition.ProductStructures
{
    public enum Gender
    {
        Unknown = 0,
        Male = 1,
        Female = 2,

        // 065: its spelling of Unknown
        Undetermined = Unknown,
    }
}
