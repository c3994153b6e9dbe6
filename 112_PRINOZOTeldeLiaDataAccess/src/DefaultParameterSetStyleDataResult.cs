/*
 * Result row pairing a hearing aid configuration id with its hardware parameter set style.
 */
namespace PRINOZO.TeldeLia.DataAccess
{
    public class DefaultParameterSetStyleDataResult
    {
        public int HearingAidConfigurationId { get; set; }
        public string HardwareParameterSetStyle { get; set; }
    }
}
