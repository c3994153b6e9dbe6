/*
 * Name and type text of one electro-acoustic part in a design.
 */
namespace PRINOZO.TeldeLia.DataAccess
{
    public class HearingAidDesignElectroAcousticPartDataResult
    {
        public string PartName { get; set; }
        public string PartType { get; set; }
    }
}
