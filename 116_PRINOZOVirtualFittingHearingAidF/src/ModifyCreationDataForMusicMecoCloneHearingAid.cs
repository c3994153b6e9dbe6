/*
 * Supplies the capability key MusicMecoClone to the shared base, which adds it to the MECO
 * feature's capabilities in the copied creation data for a music clone.
 */
using System.Diagnostics.CodeAnalysis;
using PRINOZO.VirtualFitting.Features.Framework;
using PRINOZO.VirtualFitting.Features.Framework.Data;
using PRINOZO.VirtualFitting.Services.Framework;

namespace PRINOZO.VirtualFitting.HearingAid.Factory
{
    [ExcludeFromCodeCoverage]
    // Contains no logic
    public class ModifyCreationDataForMusicMecoCloneHearingAid : ModifyCreationDataForMecoClonedHearingAidBase
    {
        public ModifyCreationDataForMusicMecoCloneHearingAid() : base("MusicMecoClone")
        {
        }
    }
}
