/*
 * Maps the single tinnitus subband-shaping parameter between its two names, with one dictionary
 * for each direction. Each dictionary is built lazily by ThreadSafe.LazyInit and cached in its
 * field.
 */
namespace PRINOZO.Fitting.Services.Soundpoint.Implementation
{
    using System.Collections.Generic;
    using Common.Extensions.System;

    public class FourSegmentTinnitusRamEepromParameterTransformer : RamEepromParameterTransformer
    {
        private IDictionary<string, string> _ramToEeprom;
        private IDictionary<string, string> _eepromToRam;

        protected override IDictionary<string, string> RamToEeprom => ThreadSafe.LazyInit(ref this._ramToEeprom, () => new Dictionary<string, string>(1)
        {
            { "TinnitusTargetSubbandShaping", "TinnitusTherapySubbandShaping" }
        });

        /// <summary>
        /// Mirror of RamToEeprom; the pair must stay identical in both maps.
        /// </summary>
        protected override IDictionary<string, string> EepromToRam => ThreadSafe.LazyInit(ref this._eepromToRam, () => new Dictionary<string, string>(1)
        {
            { "TinnitusTherapySubbandShaping", "TinnitusTargetSubbandShaping" }
        });
    }
}
