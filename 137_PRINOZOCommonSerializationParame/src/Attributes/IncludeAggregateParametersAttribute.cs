using System;

namespace PRINOZO.Common.Serialization.Parameters.Attributes
{
    /// <summary>
    /// Includes the associated parameters of the object a member holds, or of each object in the
    /// collection it holds, with those of the member's own type.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
    public sealed class IncludeAggregateParametersAttribute : Attribute
    {
        /// <summary>
        /// For a collection: each item's parameters carry the item's position (from 1) as their index.
        /// </summary>
        public bool AssumePresetIndexes { get; set; }
    }
}
