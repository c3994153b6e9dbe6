using System.Text.Json;

namespace Telriria.Programmer.Core
{
    internal static class JsonSerializationExtensions
    {
        /// <summary>The object serialized as a JSON element, with its runtime type's members.</summary>
        public static JsonElement JsonElementFromObject(object value)
        {
            return JsonSerializer.SerializeToElement(value, value.GetType());
        }
    }
}
