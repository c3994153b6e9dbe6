/*
 * A BleProgrammableDevice whose BondExists comes from the discovery information, captured once at
 * construction, instead of from a check for a long-term key in the identity store. It passes no
 * user interface to the base, so connections it opens receive null for it.
 */
using PRINOZO.Common.Logging;
using PRINOZO.Common.Extensions.System;
using PRINOZO.FCP.Programmers.Connection.Discovery;
using PRINOZO.FCP.Programmers.Connection.SecurityManager;

namespace PRINOZO.FCP.Programmers.Connection
{
    /// <summary>Class referencing an external device, with the intent of establishing a connection to it.</summary>
    public class LimitedBondKeyAccessBleProgrammableDevice : BleProgrammableDevice
    {
        public LimitedBondKeyAccessBleProgrammableDevice(
            IBleProgrammerConnection bleProgrammerConnection,
            IBleDiscoveryInformation discoveryInfo,
            ICategorizedLogger logger) : base(bleProgrammerConnection, discoveryInfo, logger)
        {
            BondExists = discoveryInfo.BondExists;
        }

        public override bool BondExists { get; }
    }
}
