// Stand-in for the office system's module API shared library: helpers of the module side.
using System;
using System.Text.Json;
using SharedLib.Models;

namespace SharedLib.Helpers
{
    /// <summary>
    /// Inter-module command data travels as text: the value's type name and its JSON, so that the
    /// other side gets back a value of the same type.
    /// </summary>
    public static class IMCUtil
    {
        private const char Separator = '|';

        /// <summary>A copy of the command whose data is serialized (when serializeData is set).</summary>
        public static IMCServerCommand SerializeCommand(IMCServerCommand cmd, bool serializeData)
        {
            return new IMCServerCommand
            {
                CommandID = cmd.CommandID,
                Info = cmd.Info,
                Result = cmd.Result,
                Data = serializeData ? SerializeIMCDataReady(cmd.Data) : cmd.Data
            };
        }

        /// <summary>The reply with its data turned back into the value that was sent.</summary>
        public static IMCServerCommand DeserializeCommandReturn(IMCServerCommand cmd)
        {
            cmd.Data = DeserializeIMCDataReady(cmd.Data is JsonElement element ? element.GetString() : cmd.Data as string);
            return cmd;
        }

        public static string SerializeIMCDataReady(object data)
        {
            return data == null ? null : data.GetType().AssemblyQualifiedName + Separator + JsonSerializer.Serialize(data, data.GetType());
        }

        public static object DeserializeIMCDataReady(string text)
        {
            if (string.IsNullOrEmpty(text))
            {
                return null;
            }

            int separator = text.IndexOf(Separator);
            var type = Type.GetType(text.Substring(0, separator), throwOnError: true);
            return JsonSerializer.Deserialize(text.Substring(separator + 1), type);
        }
    }

    public static class Utils
    {
        /// <summary>
        /// The version of the office system installed on this machine; none is installed here, so
        /// there is none (a plain stand-in for the host's installation record).
        /// </summary>
        public static Version GetInstalledNoahVersion()
        {
            return null;
        }
    }
}
