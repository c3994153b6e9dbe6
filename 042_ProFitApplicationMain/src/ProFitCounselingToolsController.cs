using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.VirtualFitting.ComponentFramework.Data;
using PRINOZO.VirtualFitting.HearingAid;
using ProFit.Application.FittingLogicCore;
using ProFit.Application.Main.Managers;
using ProFit.Application.MVC;
using ProFit.Framework.Components;

namespace ProFit.Application.Main
{
    /// <summary>
    /// The counseling tools controller as the application creates it (ProFitController); the sound
    /// environment manager knows the counseling tools by it when they are the top controller. The hearing
    /// loss simulator's effect goes to the media player through HearingLossEffectManager.
    /// </summary>
    public class ProFitCounselingToolsController : CounselingToolsController
    {
        public override void UpdateEffect(FittingSide currentSide, FittingAudiogram currentAudiogram)
        {
            var audiogram = currentAudiogram == null ? null
                : new Pair<IAudiogram>(currentAudiogram.AudiogramForSide(Side.Left), currentAudiogram.AudiogramForSide(Side.Right));
            HearingLossEffectManager.RefreshEffect(true, audiogram, currentSide);
        }

        public override void DisableEffect(FittingSide currentSide)
        {
            HearingLossEffectManager.RefreshEffect(false, null, currentSide);
        }
    }
}
