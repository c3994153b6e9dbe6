/*
 * Describes one image segment of a firmware image file: the file to load, its offset and target
 * memory, an optional format version, a compression flag, an incremental update hash and segment
 * id, and an optional condition string. Optional attributes that are absent deserialize to null or
 * false instead of raising errors. Conditions parses the stored condition string into Condition
 * objects each time it is read.
 */
using System;
using System.Collections.Generic;
using System.IO;

using YAXLib.Attributes;
using YAXLib.Enums;

using static System.FormattableString;

namespace PRINOZO.FCP.FirmwareServices.DeviceFirmwareUpdate.Serialization.FwiFile
{
	[YAXSerializeAs("image-segment")]
	[YAXSerializableType(FieldsToSerialize = YAXSerializationFields.AttributedFieldsOnly)]
	public class ImageSegment
	{
		/// <summary>
		/// Raw condition text: pieces joined by "&amp;&amp;", each of the form left:right.
		/// </summary>
		[YAXSerializableField]
		[YAXSerializeAs("condition")]
		[YAXErrorIfMissed(YAXExceptionTypes.Ignore, DefaultValue = null)]
		[YAXAttributeForClass]
		public string ConditionString { get; set; }

		[YAXSerializableField]
		[YAXSerializeAs("compressible")]
		[YAXErrorIfMissed(YAXExceptionTypes.Ignore, DefaultValue = false)]
		[YAXAttributeForClass]
		public bool CompressIfSupported { get; set; }

		/// <summary>
		/// Gets the conditions in parsed form for downstream usage.
		/// </summary>
		public IReadOnlyList<Condition> Conditions
		{
			get
			{
				// A missing condition attribute yields null rather than an empty list.
				if (ConditionString == null)
				{
					return null;
				}

				// The string is parsed anew on every read, so a malformed one throws
				// InvalidDataException here rather than during deserialization.
				return ParseConditionString(ConditionString);
			}
		}

		[YAXSerializableField]
		[YAXSerializeAs("file")]
		[YAXAttributeForClass]
		public string File { get; set; }

		[YAXSerializableField]
		[YAXSerializeAs("format-version")]
		[YAXErrorIfMissed(YAXExceptionTypes.Ignore, DefaultValue = null)]
		[YAXAttributeForClass]
		public string FormatVersion { get; set; }

		[YAXSerializableField]
		[YAXSerializeAs("offset")]
		[YAXAttributeForClass]
		public uint Offset { get; set; }

		[YAXSerializableField]
		[YAXSerializeAs("target-memory")]
		[YAXAttributeForClass]
		public string TargetMemory { get; set; }

		[YAXSerializableField]
		[YAXSerializeAs("hash")]
		[YAXErrorIfMissed(YAXExceptionTypes.Ignore, DefaultValue = null)]
		[YAXAttributeForClass]
		public uint? IncrementalDfuHash { get; set; }

		[YAXSerializableField]
		[YAXSerializeAs("id")]
		[YAXErrorIfMissed(YAXExceptionTypes.Ignore, DefaultValue = null)]
		[YAXAttributeForClass]
		public uint? IncrementalDfuSegmentId { get; set; }

		/// <summary>
		/// Example: "build:production&amp;&amp;board:A" gives two conditions, ("build",
		/// "production") and ("board", "A"). Empty pieces are dropped, so "&amp;&amp;&amp;&amp;"
		/// gives an empty array.
		/// </summary>
		private static Condition[] ParseConditionString(string conditionString)
		{
			var conditionStrings = conditionString.Split(new[] { "&&" }, StringSplitOptions.RemoveEmptyEntries);
			var conditions = new Condition[conditionStrings.Length];

			for (var i = 0; i < conditionStrings.Length; i++)
			{
				var condition = conditionStrings[i];
				var splitCondition = condition.Split(':');

				// Each piece must contain exactly one colon, so "a:b:c" throws. The pieces are
				// passed on untrimmed, so "a : b" keeps its spaces.
				if (splitCondition.Length != 2)
				{
					throw new InvalidDataException(Invariant($"The condition string {conditionString} is improperly formatted."));
				}

				var left = splitCondition[0];
				var right = splitCondition[1];

				conditions[i] = new Condition(left, right);
			}

			return conditions;
		}
	}
}
