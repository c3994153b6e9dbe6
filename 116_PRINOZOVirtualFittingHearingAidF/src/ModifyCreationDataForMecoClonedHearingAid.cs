/*
 * Supplies the capability key MecoClone to the shared base, which adds it to the MECO feature's
 * capabilities in the copied creation data for a cloned aid.
 */
using System.Diagnostics.CodeAnalysis;
using PRINOZO.VirtualFitting.Features.Framework;
using PRINOZO.VirtualFitting.Features.Framework.Data;
using PRINOZO.VirtualFitting.Services.Framework;

namespace PRINOZO.VirtualFitting.HearingAid.Factory
{
    [ExcludeFromCodeCoverage]
    // Contains no logic
    public class ModifyCreationDataForMecoClonedHearingAid : ModifyCreationDataForMecoClonedHearingAidBase
    {
        public ModifyCreationDataForMecoClonedHearingAid() : base("MecoClone")
        {
        }
    }
}
