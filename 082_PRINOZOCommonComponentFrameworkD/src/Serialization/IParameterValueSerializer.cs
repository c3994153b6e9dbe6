using System;

namespace PRINOZO.Common.ComponentFramework.Data.Serialization
{
    /// <summary>
    /// Writes values of the types it supports as text tagged with a type key, and reads them back.
    /// </summary>
    public interface IParameterValueSerializer
    {
        bool SupportsType(Type type);

        bool SupportsTypeKey(string typeKey);

        string Serialize(object value, out string typeKey);

        object Deserialize(string valueAsString, string typeKey);
    }
}
