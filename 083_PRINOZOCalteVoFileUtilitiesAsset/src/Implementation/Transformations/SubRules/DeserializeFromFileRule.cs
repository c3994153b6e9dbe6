/*
 * Replaces a parameter's layout and translator settings with values read from a JSON resource
 * embedded in this assembly. IsApplicableTo picks alterations that name a file. Alter deserializes
 * that resource, copies the word offset, read-only flag, bit counts, translator name and elements
 * onto the parameter, then refreshes its translator data. The directory, assembly and serializer
 * services can be injected, and each defaults to a shared or new instance when null.
 */
using PRINOZO.Common.ComponentFramework.Utils;
using PRINOZO.Common.Parameters.MemoryModel.Entity;
using PRINOZO.Common.Serialization;
using PRINOZO.CalteVo.FileUtilities.AssetsHarvester.Implementation.FileConverters;

namespace PRINOZO.CalteVo.FileUtilities.AssetsHarvester.Implementation.Transformations.SubRules
{
    public class DeserializeFromFileRule : ParameterTransformSubRuleBase
    {
        private readonly IAssemblyService _assemblyService;
        private readonly IDirectoryService _directoryService;
        private readonly ISerializer<FirmwareParameter> _serializer;

        public DeserializeFromFileRule()
            : this(null, null, null)
        {
        }

        public DeserializeFromFileRule(IDirectoryService directoryService, ISerializer<FirmwareParameter> serializer, IAssemblyService assemblyService)
        {
            _assemblyService = assemblyService ?? AssemblyService.Common;
            _directoryService = directoryService ?? DirectoryService.Common;

            _serializer = serializer ?? new JsonSerializer<FirmwareParameter>(false, false, true);
        }
        
        public override bool IsApplicableTo(PhysicalDefinitionParameterAlterationEntity alteration) => alteration.DeserializeFromFile != null;

        public override void Alter(FirmwareParameter parameter)
        {
            // The working directory is saved here and restored in the finally block, so a
            // directory change made during deserialization does not outlive the call, even when it
            // throws.
            var dir = _directoryService.GetCurrentDirectory();

            try
            {
                var data = Deserialize(Alteration.DeserializeFromFile);

                // We don't follow the standard alteration methodology of 
                // applying all non-null properties because we need to overwrite
                // the entire object.
                parameter.WordOffset = data.WordOffset;
                parameter.IsReadOnly = data.IsReadOnly;
                parameter.SignBits = data.SignBits;
                parameter.IntegerBits = data.IntegerBits;
                parameter.FractionalBits = data.FractionalBits;
                parameter.TranslatorName = data.TranslatorName;
                parameter.Elements = data.Elements;
                // This call runs after TranslatorName is copied, so the translator data is
                // refreshed from the new name rather than the old one.
                LegacyFirmwareDefinitionEntityWrapper.UpdateTranslatorData(parameter);
            }
            finally
            {
                _directoryService.SetCurrentDirectory(dir);
            }
        }

        private FirmwareParameter Deserialize(string filename)
        {
            var assembly = GetType().Assembly;
            // The file name is appended to a fixed namespace prefix to form the manifest resource
            // name, so "Gain.json" resolves to
            // "PRINOZO.CalteVo.FileUtilities.AssetsHarvester.Implementation.Gain.json".
            var path = $"PRINOZO.CalteVo.FileUtilities.AssetsHarvester.Implementation.{filename}";
            using (var stream = _assemblyService.GetManifestResourceStream(assembly, path))
            {
                return _serializer.Deserialize(stream);
            }
        }
    }
}
