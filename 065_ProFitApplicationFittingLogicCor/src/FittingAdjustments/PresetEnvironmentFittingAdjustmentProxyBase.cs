/*
 * Base for the preset environment proxies: it keeps the fitting instrument in FI and, in its
 * constructor, initialises the position map proxy from the wrapped adjustment's position map.
 */
using PRINOZO.VirtualFitting.ComponentFramework.Data;
using PRINOZO.VirtualFitting.Features.Framework.Adjustments;
using PRINOZO.VirtualFitting.Features.Framework.PositionMaps;
using ProFit.Framework.Components;

namespace ProFit.Application.FittingLogicCore.FittingAdjustments
{
    public class PresetEnvironmentFittingAdjustmentProxyBase : FittingAdjustmentProxyBase<EnvironmentName, PresetEnvironmentAdjustmentPositionMapProxy, PositionItemProxy>
    {
        protected IFittingInstrument FI { get; }
        public PresetEnvironmentFittingAdjustmentProxyBase(IAdjustment<EnvironmentName> adj, IFittingInstrument fittingInstrument) : base(adj)
        {
            FI = fittingInstrument;
            // Runs before any derived constructor, so derived types can subscribe to
            // PositionMapProxy events straight away.
            PositionMapProxy.Initialize(adj.PositionMap);
        }
    }
}
