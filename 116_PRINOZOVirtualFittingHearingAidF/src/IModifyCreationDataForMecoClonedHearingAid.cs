namespace PRINOZO.VirtualFitting.HearingAid.Factory
{
    /// <summary>
    /// A strategy that derives the creation data of a Meco clone from the creation data of the original aid.
    /// </summary>
    public interface IModifyCreationDataForMecoClonedHearingAid
    {
        VirtualHearingAidCreationData GetModifiedCreationDataForMecoClonedHearingAid(VirtualHearingAidCreationData virtualHearingAidCreationData);
    }
}
