/*
 * Maps the firmware-image XML root onto lists of operations, condition definitions, images and
 * actions, plus an optional version attribute. Only attributed members are serialized, so FullPath
 * never reaches the file. Load and LoadAsync deserialize through the supplied serializer, or an
 * encrypted YAX serializer by default, and then record the path they read from. The accessors
 * return read-only views of the lists, and LoadOperations keeps only the operations whose action
 * is load.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Xml.Serialization;

using PRINOZO.Common.Serialization;

using YAXLib.Attributes;
using YAXLib.Enums;

namespace PRINOZO.FCP.FirmwareServices.DeviceFirmwareUpdate.Serialization.FwiFile
{
	[YAXSerializeAs("firmware-image")]
	[YAXSerializableType(FieldsToSerialize = YAXSerializationFields.AttributedFieldsOnly)]
	public class FwiFileEntity : IFwiFirmwareImage
	{
		public const string DefaultFileName = "firmware.fwi";

		[YAXSerializableField]
		[YAXSerializeAs("load")]
		[YAXCollection(YAXCollectionSerializationTypes.Recursive, EachElementName = "operation")]
		public List<Operation> Operations { get; set; } = new List<Operation>();

		[YAXSerializableField]
		[YAXSerializeAs("conditions")]
		[YAXCollection(YAXCollectionSerializationTypes.Recursive, EachElementName = "condition")]
		public List<ConditionDefinition> ConditionDefinitions { get; set; } = new List<ConditionDefinition>();

		[YAXSerializableField]
		[YAXSerializeAs("images")]
		[YAXCollection(YAXCollectionSerializationTypes.Recursive, EachElementName = "image")]
		public List<Image> Images { get; set; } = new List<Image>();

		[YAXSerializableField]
		[YAXSerializeAs("actions")]
		[YAXCollection(YAXCollectionSerializationTypes.Recursive, EachElementName = "action")]
		public List<FirmwareImageAction> Actions { get; set; } = new List<FirmwareImageAction>();

		/// <summary>
		/// Not serialized; Load and LoadAsync set it to the path that was read.
		/// </summary>
		public string FullPath { get; set; }

		/// <summary>
		/// Gets or sets the firmware image version.
		/// </summary>
		[YAXSerializableField]
		[YAXSerializeAs("version")]
		[YAXAttributeForClass]
		[YAXErrorIfMissed(YAXExceptionTypes.Ignore)]
		public string VersionAttribute { get; set; }

		/// <summary>
		/// Builds a new filtered list on each access. The match ignores case, so an action of
		/// "LOAD" also counts.
		/// </summary>
		public IReadOnlyList<Operation> LoadOperations
		{
			get
			{
				return Operations
					.Where(op => op.Action.Equals("load", StringComparison.OrdinalIgnoreCase))
					.ToList();
			}
		}

		public static FwiFileEntity Load(string filePath, IDirectoryService directoryService,
			ISerializer<FwiFileEntity> overrideSerializer = null)
		{
			// Without an override, a YAX serializer wrapped with encryption is used.
			var fwiFile = (overrideSerializer ?? new YaxSerializer<FwiFileEntity>().WithEncryption())
				.DeserializeFromFile(filePath, directoryService);

			fwiFile.FullPath = filePath;

			return fwiFile;
		}

		/// <summary>
		/// Deserializes synchronously, like Load, and returns an already completed task holding the
		/// result.
		/// </summary>
		public static Task<FwiFileEntity> LoadAsync(string filePath, IDirectoryService directoryService,
			ISerializer<FwiFileEntity> overrideSerializer = null)
		{
			var fwiFile = (overrideSerializer ?? new YaxSerializer<FwiFileEntity>().WithEncryption())
				.DeserializeFromFile(filePath, directoryService);

			fwiFile.FullPath = filePath;

			return Task.FromResult(fwiFile);
		}

		/// <summary>
		/// AsReadOnly wraps the live list, so later changes to ConditionDefinitions show through
		/// the returned view.
		/// </summary>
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
	}
}
