/*
 * Plain holder for the styles that FwiStyleToCircuitCodeMapDataProvider.Load returns.
 */
using System.Collections.Generic;

namespace PRINOZO.FCP.FirmwareServices.FirmwareUpdate.Implementation.Serialization.FwiStyleToCircuitCodeMap
{
    public class FwiStyleToProductCircuitCodeMap : IFwiStyleToProductCircuitCodeMap
    {
        public IList<FwiStyle> FwiStyles { get; set; }
    }
}
