/*
 * Result row holding a hardware parameter set style and whether it is the default.
 */
namespace PRINOZO.TeldeLia.DataAccess
{
    public class HardwareParameterSetStyleDataResult
    {
        public bool IsDefault { get; set; }
        public string HardwareParameterSetStyle { get; set; }
    }
}
