/*
 * Holds an id and value pair plus string constants for build variants. ConditionExtensions
 * compares Value against these constants, ignoring case, to decide whether a condition fits a
 * build type.
 */
using PRINOZO.Common.Extensions.System;

namespace PRINOZO.FCP.FirmwareServices.FirmwareLoad
{
    public class Condition
    {
        public const string DevelopmentBuildConditionString = "development";
        public const string SmurfEolUnlockedBuildConditionString = "SmurfEolUnlocked";
        public const string ProductionBuildConditionString = "production";
        public const string SmurfEolBuildConditionString = "SmurfEol";

        public Condition(string id, string value)
        {
            this.Id = id.ThrowIfNullOrWhiteSpace(nameof(id));
            this.Value = value.ThrowIfNullOrWhiteSpace(nameof(value));
        }

        /// <summary>
        /// This constructor skips the checks, so Id and Value can stay null.
        /// ConditionMatchesBuildType would then fail when it reads Value.
        /// </summary>
        public Condition() {}

        public string Id { get; set; }

        public string Value { get; set; }

        public override string ToString()
        {
            return $"{this.Id}: {this.Value}";
        }
    }
}
