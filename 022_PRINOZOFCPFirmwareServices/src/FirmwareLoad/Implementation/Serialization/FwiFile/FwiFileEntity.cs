/*
 * Root object of a firmware image file, read from XML by the YAX serializer. It holds the
 * operation list under load, the condition definitions, the images and the actions. The static
 * loaders deserialize a file and then record the path it came from. The accessor methods expose
 * read-only views of the parsed lists, and LoadOperations narrows the operations to those whose
 * action is load.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using PRINOZO.Common.Extensions.System;
using PRINOZO.Common.Serialization;
using YAXLib;
using YAXLib.Attributes;
using YAXLib.Enums;

namespace PRINOZO.FCP.FirmwareServices.FirmwareLoad.Implementation.Serialization.FwiFile
{
    [YAXSerializeAs("firmware-image")]
    [YAXSerializableType(FieldsToSerialize = YAXSerializationFields.PublicPropertiesOnly)]
    public class FwiFileEntity: IFwiFirmwareImage
    {
        public const string DefaultFileName = "firmware.fwi";

        /// <summary>
        /// Filled in by the loaders after deserialization, so the object knows its source path. It
        /// is not read from the file.
        /// </summary>
        public string FullPath { get; set; }

        [YAXSerializableField, YAXSerializeAs("version"), YAXAttributeForClass, YAXErrorIfMissed(YAXExceptionTypes.Ignore)]
        public string VersionAttribute { get; set; }

        [YAXSerializableField(), YAXSerializeAs("load"), YAXCollection(YAXCollectionSerializationTypes.Recursive, EachElementName = "operation")]
        public List<Operation> Operations { get; set; } = new List<Operation>();

        [YAXSerializableField, YAXSerializeAs("conditions"), YAXCollection(YAXCollectionSerializationTypes.Recursive, EachElementName = "condition")]
        public List<ConditionDefinition> ConditionDefinitions { get; set; } = new List<ConditionDefinition>();

        [YAXSerializableField, YAXSerializeAs("images"), YAXCollection(YAXCollectionSerializationTypes.Recursive, EachElementName = "image")]
        public List<Image> Images { get; set; } = new List<Image>();

        [YAXSerializableField, YAXSerializeAs("actions"), YAXCollection(YAXCollectionSerializationTypes.Recursive, EachElementName = "action")]
        public List<FirmwareImageAction> Actions { get; set; } = new List<FirmwareImageAction>();

        /// <summary>
        /// Builds a new filtered list on every access, and keeps operations whose Action equals
        /// "load", ignoring case. Every operation is expected to carry an action attribute.
        /// </summary>
        public IReadOnlyList<Operation> LoadOperations => Operations.Where(op => op.Action.Equals("load", System.StringComparison.OrdinalIgnoreCase)).ToList();

        /// <summary>
        /// Unless a serializer is passed in, the file is read through a YAX serializer that has
        /// encryption turned on. A serializer that is passed in replaces that whole chain, which
        /// lets plain XML be read.
        /// </summary>
        public static FwiFileEntity Load(string filePath, IDirectoryService directoryService, ISerializer<FwiFileEntity> overrideSerializer = null)
        {
            var parsedFile = (overrideSerializer ?? new YaxSerializer<FwiFileEntity>().WithEncryption())
                .DeserializeFromFile(filePath, directoryService);
            parsedFile.FullPath = filePath;

            return parsedFile;
        }

        /// <summary>
        /// Does the same work as Load, all synchronously, and returns a task that has already
        /// completed.
        /// </summary>
        public static Task<FwiFileEntity> LoadAsync(string filePath, IDirectoryService directoryService, ISerializer<FwiFileEntity> overrideSerializer = null)
        {
            var parsedFile = (overrideSerializer ?? new YaxSerializer<FwiFileEntity>().WithEncryption())
                .DeserializeFromFile(filePath, directoryService);
            parsedFile.FullPath = filePath;

            return Task.FromResult(parsedFile);
        }

        public IReadOnlyList<IFirmwareConditionDefiniton> GetDefinedLoadConditions()
        {
            return ConditionDefinitions.AsReadOnly();
        }

        public IReadOnlyList<Operation> GetAllOperations()
        {
            return Operations.AsReadOnly();
        }

        public IReadOnlyList<Image> GetDefinedImages()
        {
            return Images.AsReadOnly();
        }
    } //end class
}
