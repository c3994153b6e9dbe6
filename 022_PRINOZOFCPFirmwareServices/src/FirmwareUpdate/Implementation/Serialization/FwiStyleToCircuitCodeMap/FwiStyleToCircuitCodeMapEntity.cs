/*
 * Root XML entity for the style map, whose FwiStyle elements sit directly under the root with no
 * containing element.
 */
using System.Collections.Generic;
using YAXLib;
using YAXLib.Attributes;
using YAXLib.Enums;

namespace PRINOZO.FCP.FirmwareServices.FirmwareUpdate.Implementation.Serialization.FwiStyleToCircuitCodeMap
{
    [YAXSerializeAs("FwiStyleToCircuitCodeMap")]
    public class FwiStyleToCircuitCodeMapEntity
    {
        [YAXCollection(YAXCollectionSerializationTypes.RecursiveWithNoContainingElement)]
        public List<FwiStyle> FwiStyles { get; set; } = new List<FwiStyle>();
    }
}
