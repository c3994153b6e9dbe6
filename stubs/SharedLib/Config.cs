// Stand-in for the office system's module API shared library: where the module API proxy stands
// and which ports it may take. Read from ModuleApiProxyConfiguration.json in the proxy folder,
// the setting that points the module at the proxy on this machine.
using System.IO;
using System.Text.Json;

namespace SharedLib.Config
{
    public class ModuleApiProxyConfigurationData
    {
        /// <summary>The proxy executable, relative to the proxy folder.</summary>
        public string Location { get; set; }
        public ushort MinPort { get; set; }
        public ushort MaxPort { get; set; }
    }

    public static class Configuration
    {
        public const string FileName = "ModuleApiProxyConfiguration.json";

        /// <summary>The configuration in that folder, or null when it has none.</summary>
        public static ModuleApiProxyConfigurationData LoadConfigurationData(string folder)
        {
            var path = Path.Combine(folder, FileName);
            if (!File.Exists(path))
            {
                return null;
            }

            return JsonSerializer.Deserialize<ModuleApiProxyConfigurationData>(File.ReadAllText(path),
                new JsonSerializerOptions { PropertyNameCaseInsensitive = true });
        }
    }
}
