/*
 * Row describing one hearing aid design: a permanent id, a description and its electro-acoustic
 * parts. The parts list starts empty rather than null.
 */
using System.Collections.Generic;

namespace PRINOZO.TeldeLia.DataAccess
{
    public class HearingAidDesignDetailsDataResult
    {
        public int PermanentId { get; set; }
        public string Description { get; set; }
        public List<HearingAidDesignElectroAcousticPartDataResult> ElectroAcousticParts { get; set; } = new List<HearingAidDesignElectroAcousticPartDataResult>();
    }
}
