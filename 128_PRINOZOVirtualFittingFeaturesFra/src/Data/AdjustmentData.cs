using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Common.Extensions.System;
using Newtonsoft.Json;
using ProtoBuf;

namespace PRINOZO.VirtualFitting.Features.Framework.Data
{
    /// <summary>
    /// This object represents a single Adjustment.  This class represents the data contract between the
    /// latest version of Melverex (or other Firmware providers via API) and a single Adjustment.
    /// Include this in any feature data object for each adjustment provided in Feature meta data.
    /// </summary>
    [JsonObject(MemberSerialization.Fields)]
    [ProtoContract]
    public class AdjustmentData
    {
        /// <summary>
        /// Only this name field passes through the setter, so the name is interned on assignment.
        /// </summary>
        private string? _name;

        /// <summary>
        /// Gets or sets the name of this Adjustment.  This name matches the features Adjustment name exactly, and is
        /// used to match this data to their particular Adjustment.
        /// </summary>
        [JsonProperty]
        [ProtoMember(1)]
        public string? Name
        {
            // This returns the interned instance that the setter stored.
            get => _name;
            // Interning lets many adjustment records with the same name share one string instance.
            // Null is handed to GetInternedReference unchanged.
            set => _name = value.GetInternedReference();
        }

        /// <summary>
        /// Gets or sets the name of the particular Adjustment Template to use.  For example, a Parametric Equalizer,
        /// which is templated according to the number of bands.  This field contains the name of the template to follow,
        /// in this example PE_0, PE_8 or PE_16.  If a particular feature does not support Templates, leave this field
        /// unset.
        /// </summary>
        [JsonProperty]
        [ProtoMember(2)]
        public string? AdjustmentTemplateName { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the Position Map should be created solely from the product channels.
        /// If this flag is set, the View Model will ignore the PositionMapData and create a level adjustment with a single position for
        /// each channel supported by the product.  This is useful to avoid tedious and repetitive data transfer of things like
        /// level controls and delay lines, since 99.5% of products have the same number of channels for each line.
        /// </summary>
        [JsonProperty]
        [ProtoMember(3)]
        public bool CreateBasedOnProductChannels { get; set; }

        /// <summary>
        /// Gets or sets the data for this adjustment position map.  May be null if CreateBasedOnProductChannels is true.
        /// </summary>
        [JsonProperty]
        [ProtoMember(4)]
        public PositionMapData? PositionMapData { get; set; }
    }
}
