/*
 * Keeps Enabled as local state on this proxy, so reading or setting it never touches the wrapped
 * real item.
 */
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.VirtualFitting.Features.Framework.PositionMaps;

namespace ProFit.Application.FittingLogicCore.FittingAdjustments
{
    public class PositionItemProxyWithLocalEnabled : PositionItemProxy
    {
        public PositionItemProxyWithLocalEnabled() : base()
        {

        }

        public override bool Enabled { get; set; }
    }
}
