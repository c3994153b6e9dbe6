using System;
using System.Collections.Generic;

using PRINOZO.Common.Definition.FirmwareStructures;
using PRINOZO.Common.Extensions.System;

using YAXLib.Attributes;
using YAXLib.Enums;

namespace PRINOZO.FCP.FirmwareServices.DeviceFirmwareUpdate.Serialization.FwiFile
{
    /// <summary>
    /// Id and Value are settable and the parameterless constructor leaves them null, for serializer
    /// use; only the two-argument constructor enforces non-blank values.
    /// </summary>
    public class Condition
    {
        /// <summary>
        /// The condition value used when the condition ID is <see cref="PackageCondition.CheckBuild" />
        /// </summary>
        public const String DevelopmentBuildConditionString = "development";

        /// <summary>
        /// The Smurf V2 build type condition value used when the condition ID is <see cref="PackageCondition.CheckBuild" />
        /// </summary>
        public const String SmurfEolUnlockedBuildConditionString = "SmurfEolUnlocked";

        /// <summary>
        /// The condition value used when the condition ID is <see cref="PackageCondition.CheckBuild" />
        /// </summary>
        public const String ProductionBuildConditionString = "production";

        /// <summary>
        /// The Smurf V2 build type condition value used when the condition ID is <see cref="PackageCondition.CheckBuild" />
        /// </summary>
        public const String SmurfEolBuildConditionString = "SmurfEol";

        public Condition(String id, String value)
        {
            Id = id.ThrowIfNullOrWhiteSpace(nameof(id));
            Value = value.ThrowIfNullOrWhiteSpace(nameof(value));
        }

        public Condition()
        {
        }

        public String Id { get; set; }
        public String Value { get; set; }

        public override String ToString()
        {
            return FormattableString.Invariant($"{Id}: {Value}");
        }
    }

    public static class ConditionExtensions
    {
        /// <summary>
        /// Determines whether the value of the condition matches a build type for the firmware encryption level ie production/development.
        /// </summary>
        public static Boolean ConditionMatchesBuildType(this Condition condition, FirmwareEncryptionType buildType)
        {
            // Undefined enum values throw before any comparison.
            if (!Enum.IsDefined(typeof(FirmwareEncryptionType), buildType))
                throw new ArgumentOutOfRangeException(nameof(buildType));

            if (buildType == FirmwareEncryptionType.Encrypted)
                return condition.Value.Equals(Condition.ProductionBuildConditionString, StringComparison.OrdinalIgnoreCase)
                    || condition.Value.Equals(Condition.SmurfEolBuildConditionString, StringComparison.OrdinalIgnoreCase);

            if (buildType == FirmwareEncryptionType.Unencrypted)
                return condition.Value.Equals(Condition.DevelopmentBuildConditionString, StringComparison.OrdinalIgnoreCase)
                    || condition.Value.Equals(Condition.SmurfEolUnlockedBuildConditionString, StringComparison.OrdinalIgnoreCase);

            // Reached for a defined encryption type that has no build strings mapped to it.
            throw new InvalidOperationException($"No build type condition matches are defined for {buildType}");
        }
    }

    [YAXSerializeAs("condition")]
    public class ConditionDefinition : IFirmwareConditionDefiniton
    {
        [YAXSerializeAs("description")]
        [YAXAttributeForClass]
        public String Description { get; set; }

        [YAXSerializeAs("id")]
        [YAXAttributeForClass]
        public String Id { get; set; }

        [YAXDontSerialize]
        IReadOnlyList<IFirmwareConditionValue> IFirmwareConditionDefiniton.Values => Values.SelectToReadOnlyList(v => (ConditionValue)v);

        /// <summary>
        /// Each condition-value element sits directly inside the condition element with no wrapping
        /// list element.
        /// </summary>
        [YAXCollection(YAXCollectionSerializationTypes.RecursiveWithNoContainingElement, EachElementName = "condition-value")]
        public List<ConditionValue> Values { get; set; } = new List<ConditionValue>();
    }
}
