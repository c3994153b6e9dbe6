/*
 * Maps one image-segment element, meaning a file placed at an offset in a target memory. It can
 * also carry a compressible flag and optional incremental-update hash and segment id attributes.
 * Its condition attribute is parsed on demand into Condition objects, as name:value pairs joined
 * by "&&".
 */
using System.Collections.Generic;
using System.IO;
using YAXLib;
using YAXLib.Attributes;
using YAXLib.Enums;
using static System.FormattableString;

namespace PRINOZO.FCP.FirmwareServices.FirmwareLoad.Implementation.Serialization.FwiFile
{
    [YAXSerializeAs("image-segment")]
    [YAXSerializableType(FieldsToSerialize = YAXSerializationFields.PublicPropertiesOnly)]
    public class ImageSegment
    {
        [YAXSerializableField, YAXSerializeAs("condition"), YAXAttributeForClass]
        [YAXErrorIfMissed(YAXExceptionTypes.Ignore, DefaultValue = null)]
        public string ConditionString { get; set; }

        [YAXSerializableField, YAXSerializeAs("compressible"), YAXAttributeForClass]
        [YAXErrorIfMissed(YAXExceptionTypes.Ignore, DefaultValue = false)]
        public bool CompressIfSupported { get; set; }

        /// <summary>
        /// The string is parsed again on every read, and the result is not cached. When the
        /// attribute is missing, the result is null. An empty attribute gives an empty array
        /// instead.
        /// </summary>
        public IReadOnlyList<Condition> Conditions
        {
            get
            {
                if (ConditionString != null)
                {
                    // If there is more than one condition, they must be listed together with '&&' with no whitespace
                    //      Example: <image-segment condition="OperatingPower:Econ&&FittingPower:Fitting" target-memory="DEVICE" file="economy-fit.img" offset="0x00"/>
                    return ParseConditionString(ConditionString);
                }

                return null;
            }
        }

        [YAXSerializableField, YAXSerializeAs("file"), YAXAttributeForClass]
        public string File { get; set; }

        [YAXSerializableField, YAXSerializeAs("offset"), YAXAttributeForClass]
        public uint Offset { get; set; }

        [YAXSerializableField, YAXSerializeAs("target-memory"), YAXAttributeForClass]
        public string TargetMemory { get; set; }


        /// <summary>
        /// Nullable, so a missing attribute stays null instead of becoming 0.
        /// </summary>
        [YAXSerializableField, YAXSerializeAs("hash"), YAXAttributeForClass]
        [YAXErrorIfMissed(YAXExceptionTypes.Ignore, DefaultValue = null)]
        public uint? IncrementalDfuHash { get; set; }

        [YAXSerializableField, YAXSerializeAs("id"), YAXAttributeForClass]
        [YAXErrorIfMissed(YAXExceptionTypes.Ignore, DefaultValue = null)]
        public uint? IncrementalDfuSegmentId { get; set; }

        /// <summary>
        /// The string is split on "&amp;&amp;", and empty pieces are dropped. For example,
        /// "OperatingPower:Econ&amp;&amp;FittingPower:Fitting" gives the pairs (OperatingPower,
        /// Econ) and (FittingPower, Fitting). "A:x&amp;&amp;&amp;&amp;B:y" also gives two pairs.
        /// The pieces are not trimmed.
        /// </summary>
        private static Condition[] ParseConditionString(string conditionString)
        {
            var andSplit = conditionString.Split(new[] { "&&" }, System.StringSplitOptions.RemoveEmptyEntries);
            var conditions = new Condition[andSplit.Length];

            for (var index = 0; index < andSplit.Length; index++)
            {
                var conditionPart = andSplit[index];
                var levelSplit = conditionPart.Split(':');
                // Each piece must contain exactly one colon. Both "Power" and "Power:Econ:Low"
                // raise InvalidDataException, and the message carries the whole original string.
                if (levelSplit.Length != 2)
                {
                    throw new InvalidDataException(Invariant($"The condition string {conditionString} is improperly formatted."));
                }

                var name = levelSplit[0];
                var condition = levelSplit[1];

                conditions[index] = new Condition(name, condition);
            }

            return conditions;
        }
    }
}
