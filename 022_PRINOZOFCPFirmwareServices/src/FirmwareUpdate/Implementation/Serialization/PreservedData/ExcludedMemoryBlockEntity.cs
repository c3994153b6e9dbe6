/*
 * YAXLib entity for one excluded memory block, written as a Memory element whose attributes are
 * the block name, a DisableWritingPsmValues flag and an optional comment. The name is converted to
 * and from a ParameterIdentifier through a private string property. Value equality compares the
 * identifier and the flag, but not the comment.
 */
using PRINOZO.Common.ComponentFramework.Data;
using System;
using YAXLib;
using YAXLib.Attributes;
using YAXLib.Enums;

namespace PRINOZO.FCP.FirmwareServices.FirmwareUpdate.Implementation.Serialization.PreservedData
{
    [YAXSerializableType(FieldsToSerialize = YAXSerializationFields.AllFields, Options = YAXSerializationOptions.DontSerializeNullObjects)]
    [YAXSerializeAs("Memory")]
    public class ExcludedMemoryBlockEntity
    {
        /// <summary>
        /// Name is required, and a missing attribute raises a YAXLib error. Reading parses the
        /// string with ParameterIdentifier.Parse and writing uses ToString, so the two must
        /// round-trip.
        /// </summary>
        [YAXAttributeForClass]
        [YAXSerializableField]
        [YAXSerializeAs("Name")]
        [YAXErrorIfMissed(YAXExceptionTypes.Error)]
        // ReSharper disable once UnusedMember.Local
        private string NameForSerialization
        {
            get { return ParameterIdentifier.ToString(); }
            set { ParameterIdentifier = ParameterIdentifier.Parse(value); }
        }

        public ParameterIdentifier ParameterIdentifier { get; private set; }

        /// <summary>
        /// Optional: when the attribute is absent the flag stays false.
        /// </summary>
        [YAXAttributeForClass]
        [YAXSerializableField]
        [YAXErrorIfMissed(YAXExceptionTypes.Ignore, DefaultValue = false)]
        public readonly bool DisableWritingPsmValues;

        /// <summary>
        /// Optional, and written only when it is not null.
        /// </summary>
        [YAXAttributeForClass]
        [YAXSerializableField]
        [YAXSerializeAs("Comment")]
        [YAXErrorIfMissed(YAXExceptionTypes.Ignore, DefaultValue = null)]
        [YAXDontSerializeIfNull]
        public readonly string Comment;

        /// <summary>
        /// An XML helper constructor
        /// </summary>
        public ExcludedMemoryBlockEntity()
        {
        }

        /// <summary>
        /// The parameter defaults match the serializer defaults for the two optional attributes.
        /// </summary>
        public ExcludedMemoryBlockEntity(ParameterIdentifier parameterIdentifier, bool disableWritingPsmValues = false, string comment = null)
        {
            ParameterIdentifier = parameterIdentifier;
            DisableWritingPsmValues = disableWritingPsmValues;
            Comment = comment;
        }

        /// <summary>
        /// Comment is not compared, so two blocks that differ only in their comment are equal.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj)) return false;
            if (ReferenceEquals(this, obj)) return true;
            var entity = obj as ExcludedMemoryBlockEntity;
            return !ReferenceEquals(null, entity) &&
                   ParameterIdentifier == entity.ParameterIdentifier &&
                   DisableWritingPsmValues == entity.DisableWritingPsmValues;
        }

        /// <summary>
        /// Hashes the same two members that Equals compares, so equal entities get equal hashes.
        /// unchecked lets the multiply-add wrap on overflow instead of throwing.
        /// </summary>
        public override int GetHashCode()
        {
            unchecked
            {
                var hash = 17;
                hash = hash * 29 + ParameterIdentifier.GetHashCode();
                hash = hash * 29 + DisableWritingPsmValues.GetHashCode();
                return hash;
            }
        }

        /// <summary>
        /// A null left side equals only a null right side. Otherwise Equals handles the case where
        /// only the right side is null.
        /// </summary>
        public static bool operator ==(ExcludedMemoryBlockEntity lhs, ExcludedMemoryBlockEntity rhs)
        {
            if (ReferenceEquals(null, lhs)) return ReferenceEquals(null, rhs);
            return lhs.Equals(rhs);
        }

        public static bool operator !=(ExcludedMemoryBlockEntity lhs, ExcludedMemoryBlockEntity rhs)
        {
            return !(lhs == rhs);
        }
    }
}
