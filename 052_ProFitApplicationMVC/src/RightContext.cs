/*
 * Right-ear side context: reports Side.Right and clears the global undo stacks before base
 * initialization whenever a virtual hearing aid is present.
 */
using ProFit.Application.FittingLogicCore;


namespace ProFit.Application.MVC;

public class RightContext(FittingModel state) : SideContext(state)
{
    protected override void InitializeSideContext()
    {
        if (VirtualHearingAid != null)
        {
            GlobalFittingData.Instance.UndoMgr.ClearStacks();
        }

        base.InitializeSideContext();
    }

    public override PRINOZO.Common.ComponentFramework.Data.Side Side => PRINOZO.Common.ComponentFramework.Data.Side.Right;
}
