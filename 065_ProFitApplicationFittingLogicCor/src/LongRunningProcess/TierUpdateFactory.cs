/*
 * Builds the parts of a tier update. It creates one monaural tier update per instrument, aimed at
 * the configuration key that the supplied function returns for that instrument's side. It also
 * creates the message handlers for an initial and a later disconnect. The wireless flag is used
 * only by the initial-disconnect handler.
 */
using System;
using PRINOZO.TeldeLia.Definition.ProductStructures;
using ProFit.Application.FittingLogicCore.Extensions;
using ProFit.Framework.Communications.Interfaces;
using ProFit.Framework.Components;
using ProFitStringEnums;

namespace ProFit.Application.FittingLogicCore.LongRunningProcess
{
    public class TierUpdateFactory : IDeviceUpdateFactory
    {
        private readonly Func<FittingSide, IMarketedHearingAidConfigurationKey> _getTargetMhacKey;
        private bool _isWireless;

        /// <summary>
        /// Static so the category can be read without an instance; the instance property returns
        /// the same value.
        /// </summary>
        public static string TierUpdateLoggingCategory => "Tier Update";

        public string LoggingCategory => TierUpdateLoggingCategory;

        public TierUpdateFactory(Func<FittingSide, IMarketedHearingAidConfigurationKey> getTargetMhacKey, bool isWireless)
        {
            _getTargetMhacKey = getTargetMhacKey;
            _isWireless = isWireless;
        }

        public IMonauralLongRunningProcess CreateMonauralLongRunningProcess(IFittingInstrument fittingInstrument, IReconnectHearingAidPlan reconnectionPlan)
        {
            // The instrument's side is converted to a fitting side, and the key function is called
            // once for each process created.
            return new MonauralTierUpdate(fittingInstrument, _getTargetMhacKey(fittingInstrument.Side.ToFittingSide()), reconnectionPlan);
        }

        public ISideAwareMessageHandler CreateInitialDisconnectedMessageHandler(FittingSide fittingSide)
        {
            return new DeviceUpdateInitialDisconnectedMessageHandler(fittingSide,_isWireless);
        }

        public ISideAwareMessageHandler CreateSecondaryDisconnectedMessageHandler(FittingSide fittingSide)
        {
            return new TierUpdateSecondaryDisconnectedMessageHandler(fittingSide);
        }
    }
}
