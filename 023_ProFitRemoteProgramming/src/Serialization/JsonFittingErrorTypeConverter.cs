/*
 * Converts FittingErrorType to and from its enum name in JSON.
 */
using PRINOZO.FCP.Programmers.RemoteProgramming;
using Newtonsoft.Json;
using System;
using ProFit.RemoteProgramming.Enums;

namespace ProFit.RemoteProgramming.Serialization
{
    public class JsonFittingErrorTypeConverter : JsonConverter<FittingErrorType>
    {
        public override FittingErrorType ReadJson(JsonReader reader, Type objectType, FittingErrorType existingValue, bool hasExistingValue,
                                                 JsonSerializer serializer)
        {
            // Enum.TryParse here is case-sensitive. A null token or a name not in the enum yields
            // Unknown instead of throwing.
            if (Enum.TryParse((string)reader.Value, out FittingErrorType parsedEnum))
            {
                return parsedEnum;
            }
            else
            {
                return FittingErrorType.Unknown;
            }
        }

        public override void WriteJson(JsonWriter writer, FittingErrorType value, JsonSerializer serializer)
        {
            // Writes the name, e.g. None becomes "None", which ReadJson parses back.
            writer.WriteValue(FormattableString.Invariant($"{value}"));
        }
    }
}
