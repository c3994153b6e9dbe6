/*
 * Turns a pair of fitting instruments into start-fitting aids. The device models come from the
 * first instrument's programmer model and are shared by both sides.
 */
using System.Linq;
using JetBrains.Annotations;
using ProFit.Framework.Communications;
using ProFit.Framework.Communications.Interfaces;
using ProFit.Framework.Components;

namespace ProFit.Application.FittingLogicCore.Extensions
{
    public static class FittingInstrumentToStartFittingAid
    {
        [Pure]
        public static IPair<IStartFittingAid> ToStartFittingAids(this IReadOnlyPair<IFittingInstrument> fittingInstruments)
        {
            var deviceModels = fittingInstruments.First().FittingDataManager.CommServices.CommunicationsManager.ProgrammerModel.DeviceModels;

            // A side without a virtual hearing aid becomes null. The branded flag is true unless
            // the side's accessor explicitly reports false, so a null accessor gives true.
            return fittingInstruments.Convert<IStartFittingAid>(i => i.VirtualHearingAid != null
                ? new StartFittingAidFromVirtualHearingAid(i.VirtualHearingAid, i.MarketedHearingAidController.MarketedHearingAidConfigurationKey, deviceModels[i.Side].ParameterAccessor?.IsBrandedBySuite != false)
                : null);
        }
    }
}
