/*
 * Defines serializable records that describe parameter transformation rules: per-firmware global
 * names, per-memory entries, element renames for split parameters, and conditional "when … then
 * return … otherwise return" filters whose result can carry a rename, prefix or suffix. Each
 * record is mapped for Newtonsoft JSON (opt-in members only), protobuf-net (numbered members) and
 * YAXLib XML (mostly attributes, null objects skipped). Records that hold lists replace record
 * equality with element-by-element comparison and a matching hash, so two rules loaded separately
 * from the same data compare equal. The filter record compares its nested ThenReturn and
 * OtherwiseReturn records with their own record equality. Every record overrides ToString to print
 * its own type name followed by the record's PrintMembers output.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using ProtoBuf;

namespace PRINOZO.TeldeLia.Parameters.Transformations;

/// <summary>
/// Holds a parameter's global name together with its list of firmware-specific names; XML element
/// "Parameter", with GlobalName written as an attribute.
/// </summary>
[JsonObject(MemberSerialization = MemberSerialization.OptIn)]
[ProtoContract]
[YAXLib.Attributes.YAXSerializableType(Options = YAXLib.Enums.YAXSerializationOptions.DontSerializeNullObjects)]
[YAXLib.Attributes.YAXSerializeAs("Parameter")]
public sealed record ParameterTransformationParameterEntity
{
    /// <summary>
    /// The Global Name of the parameter
    /// </summary>
    [JsonProperty]
    [ProtoMember(1)]
    [YAXLib.Attributes.YAXAttributeForClass]
    public string GlobalName { get; set; }

    /// <summary>
    /// A List of <see cref="ParameterTransformationFirmwareSpecificNameEntity"/>s that describe differing parameter
    /// names for each firmware
    /// </summary>
    [JsonProperty]
    [ProtoMember(2)]
    [YAXLib.Attributes.YAXErrorIfMissed(YAXLib.Enums.YAXExceptionTypes.Ignore)]
    public List<ParameterTransformationFirmwareSpecificNameEntity> FirmwareSpecificNames { get; set; }

    /// <summary>
    /// Record equality would compare the List references, so two separately built lists with the
    /// same items would differ; this compares contents in order instead, and a null list equals
    /// only another null list, never an empty one.
    /// </summary>
    public bool Equals(ParameterTransformationParameterEntity other)
    {
        var test = ReferenceEquals(this, other);

        // SequenceEqual uses the element type's own equality and is order-sensitive, so [A, B] and
        // [B, A] are unequal.
        if (!test)
            test = other != null &&
                     GlobalName == other.GlobalName &&
                     ((FirmwareSpecificNames == null && other.FirmwareSpecificNames == null) || (FirmwareSpecificNames != null && other.FirmwareSpecificNames != null && FirmwareSpecificNames.SequenceEqual(other.FirmwareSpecificNames)));

        return test;
    }

    /// <summary>
    /// Kept consistent with Equals: the same name and the same items in the same order give the
    /// same hash. A null list and an empty list both add nothing, so they hash alike even though
    /// Equals treats them as different, which is allowed.
    /// </summary>
    public override int GetHashCode()
    {
        var hash = new HashCode();

        hash.Add(GlobalName);

        if (FirmwareSpecificNames != null)
        {
            foreach (ParameterTransformationFirmwareSpecificNameEntity item in FirmwareSpecificNames)
            {
                hash.Add(item);
            }
        }

        return hash.ToHashCode();
    }

    /// <summary>
    /// Produces e.g. "ParameterTransformationPerMemoryParamEntity { Name = X }" style output using
    /// this record's type name.
    /// </summary>
    public override string ToString()
    {
        var builder = new System.Text.StringBuilder();

        builder.Append(nameof(ParameterTransformationParameterEntity));
        builder.Append(" { ");
        // PrintMembers returns true when it wrote at least one member, so the space before the
        // closing brace is only added then, giving "{ }" rather than "{  }" for no members.
        if (PrintMembers(builder))
        {
            builder.Append(' ');
        }
        builder.Append('}');

        return builder.ToString();
    }
}

/// <summary>
/// Single-name entry for a memory parameter, serialized as XML element "PerMemoryParam" with Name
/// as an attribute; it keeps plain record equality because it has no list.
/// </summary>
[JsonObject(MemberSerialization = MemberSerialization.OptIn)]
[ProtoContract]
[YAXLib.Attributes.YAXSerializableType(Options = YAXLib.Enums.YAXSerializationOptions.DontSerializeNullObjects)]
[YAXLib.Attributes.YAXSerializeAs("PerMemoryParam")]
public sealed record ParameterTransformationPerMemoryParamEntity
{
    /// <summary>
    /// The Name of the memory parameter entry
    /// </summary>
    [JsonProperty]
    [ProtoMember(1)]
    [YAXLib.Attributes.YAXAttributeForClass]
    public string Name { get; set; }

    public override string ToString()
    {
        var builder = new System.Text.StringBuilder();

        builder.Append(nameof(ParameterTransformationPerMemoryParamEntity));
        builder.Append(" { ");
        if (PrintMembers(builder))
        {
            builder.Append(' ');
        }
        builder.Append('}');

        return builder.ToString();
    }
}

/// <summary>
/// Maps one element index of a split parameter to a new name; both values are XML attributes. Its
/// default record equality compares Element and Name by value, which ElementRenames comparisons in
/// the split parameter rely on.
/// </summary>
[JsonObject(MemberSerialization = MemberSerialization.OptIn)]
[ProtoContract]
[YAXLib.Attributes.YAXSerializableType(Options = YAXLib.Enums.YAXSerializationOptions.DontSerializeNullObjects)]
[YAXLib.Attributes.YAXSerializeAs("Rename")]
public sealed record ParameterTransformationSplitParameterElementRenameEntity
{
    /// <summary>
    /// The Element number to be renamed
    /// </summary>
    [JsonProperty]
    [ProtoMember(1)]
    [YAXLib.Attributes.YAXAttributeForClass]
    public int Element { get; set; }

    /// <summary>
    /// The new name for the parameter element
    /// </summary>
    [JsonProperty]
    [ProtoMember(2)]
    [YAXLib.Attributes.YAXAttributeForClass]
    public string Name { get; set; }

    public override string ToString()
    {
        var builder = new System.Text.StringBuilder();

        builder.Append(nameof(ParameterTransformationSplitParameterElementRenameEntity));
        builder.Append(" { ");
        if (PrintMembers(builder))
        {
            builder.Append(' ');
        }
        builder.Append('}');

        return builder.ToString();
    }
}

/// <summary>
/// Describes a split parameter and its element renames; it shares the XML element name "Parameter"
/// with the global parameter record, so which type is read depends on where it sits in the
/// document.
/// </summary>
[JsonObject(MemberSerialization = MemberSerialization.OptIn)]
[ProtoContract]
[YAXLib.Attributes.YAXSerializableType(Options = YAXLib.Enums.YAXSerializationOptions.DontSerializeNullObjects)]
[YAXLib.Attributes.YAXSerializeAs("Parameter")]
public sealed record ParameterTransformationSplitParameterEntity
{
    /// <summary>
    /// This mut return exactly the same name as supplied in the parameter map
    /// </summary>
    [JsonProperty]
    [ProtoMember(1)]
    [YAXLib.Attributes.YAXAttributeForClass]
    public string Name { get; set; }

    /// <summary>
    /// A List of <see cref="ParameterTransformationSplitParameterElementRenameEntity"/>s that describe the elements to be renamed
    /// </summary>
    [JsonProperty]
    [ProtoMember(2)]
    [YAXLib.Attributes.YAXErrorIfMissed(YAXLib.Enums.YAXExceptionTypes.Ignore)]
    public List<ParameterTransformationSplitParameterElementRenameEntity> ElementRenames { get; set; }

    /// <summary>
    /// Same content comparison as the global parameter record: Name must match and ElementRenames
    /// must both be null or hold equal renames in the same order.
    /// </summary>
    public bool Equals(ParameterTransformationSplitParameterEntity other)
    {
        var test = ReferenceEquals(this, other);

        if (!test)
            test = other != null &&
                   Name == other.Name &&
                   ((ElementRenames == null && other.ElementRenames == null) || (ElementRenames != null && other.ElementRenames != null && ElementRenames.SequenceEqual(other.ElementRenames)));

        return test;
    }

    /// <summary>
    /// Each rename record is hashed by value, so lists with equal renames in equal order produce
    /// equal hashes, matching Equals.
    /// </summary>
    public override int GetHashCode()
    {
        var hash = new HashCode();

        hash.Add(Name);

        if (ElementRenames != null)
        {
            foreach (ParameterTransformationSplitParameterElementRenameEntity item in ElementRenames)
            {
                hash.Add(item);
            }
        }

        return hash.ToHashCode();
    }

    public override string ToString()
    {
        var builder = new System.Text.StringBuilder();

        builder.Append(nameof(ParameterTransformationSplitParameterEntity));
        builder.Append(" { ");
        if (PrintMembers(builder))
        {
            builder.Append(' ');
        }
        builder.Append('}');

        return builder.ToString();
    }
}

/// <summary>
/// Result part of a filter: the value to return (XML attribute "Value") plus optional rename,
/// prefix and suffix; missing optional attributes are ignored rather than raising errors when
/// reading XML.
/// </summary>
[JsonObject(MemberSerialization = MemberSerialization.OptIn)]
[ProtoContract]
[YAXLib.Attributes.YAXSerializableType(Options = YAXLib.Enums.YAXSerializationOptions.DontSerializeNullObjects)]
[YAXLib.Attributes.YAXSerializeAs("ThenReturn")]
public sealed record ParameterTransformationThenReturnFilterEntity
{
    /// <summary>
    /// The name of the value to return
    /// </summary>
    [JsonProperty]
    [ProtoMember(1)]
    [YAXLib.Attributes.YAXAttributeForClass]
    [YAXLib.Attributes.YAXSerializeAs("Value")]
    public string ReturnValue { get; set; }
        
    /// <summary>
    /// A replacement name for the parameter
    /// </summary>
    [JsonProperty]
    [ProtoMember(2)]
    [YAXLib.Attributes.YAXAttributeForClass]
    [YAXLib.Attributes.YAXErrorIfMissed(YAXLib.Enums.YAXExceptionTypes.Ignore)]
    public string RenameTo { get; set; }
        
    /// <summary>
    /// Stored as protobuf member 3; the numbers 1–4 are the wire tags and must stay unchanged for
    /// existing serialized data to load.
    /// </summary>
    [JsonProperty]
    [ProtoMember(3)]
    [YAXLib.Attributes.YAXAttributeForClass]
    [YAXLib.Attributes.YAXErrorIfMissed(YAXLib.Enums.YAXExceptionTypes.Ignore)]
    public string WithPrefix { get; set; }
        
    [JsonProperty]
    [ProtoMember(4)]
    [YAXLib.Attributes.YAXAttributeForClass]
    [YAXLib.Attributes.YAXErrorIfMissed(YAXLib.Enums.YAXExceptionTypes.Ignore)]
    public string WithSuffix { get; set; }

    public override string ToString()
    {
        var builder = new System.Text.StringBuilder();

        builder.Append(nameof(ParameterTransformationThenReturnFilterEntity));
        builder.Append(" { ");
        if (PrintMembers(builder))
        {
            builder.Append(' ');
        }
        builder.Append('}');

        return builder.ToString();
    }
}
    
/// <summary>
/// Conditional rule built from a version constraint, three option lists and two result records;
/// serialized as XML element "When".
/// </summary>
[JsonObject(MemberSerialization = MemberSerialization.OptIn)]
[ProtoContract]
[YAXLib.Attributes.YAXSerializableType(Options = YAXLib.Enums.YAXSerializationOptions.DontSerializeNullObjects)]
[YAXLib.Attributes.YAXSerializeAs("When")]
public sealed record ParameterTransformationWhenFilterEntity : IEquatable<ParameterTransformationWhenFilterEntity>
{
    [JsonProperty]
    [ProtoMember(1)]
    [YAXLib.Attributes.YAXAttributeForClass]
    [YAXLib.Attributes.YAXErrorIfMissed(YAXLib.Enums.YAXExceptionTypes.Ignore)]
    public string VersionConstraintIs { get; set; }

    [JsonProperty]
    [ProtoMember(2)]
    [YAXLib.Attributes.YAXErrorIfMissed(YAXLib.Enums.YAXExceptionTypes.Ignore)]
    public List<ParameterTransformationOptionEntity> ParameterIs { get; set; }

    [JsonProperty]
    [ProtoMember(3)]
    [YAXLib.Attributes.YAXErrorIfMissed(YAXLib.Enums.YAXExceptionTypes.Ignore)]
    public List<ParameterTransformationOptionEntity> BlockIs { get; set; }

    [JsonProperty]
    [ProtoMember(4)]
    [YAXLib.Attributes.YAXErrorIfMissed(YAXLib.Enums.YAXExceptionTypes.Ignore)]
    public List<ParameterTransformationOptionEntity> AndBlockIs { get; set; }

    /// <summary>
    /// Unlike OtherwiseReturn and the other optional members, this carries no
    /// YAXErrorIfMissed(Ignore) attribute.
    /// </summary>
    [JsonProperty]
    [ProtoMember(5)]
    public ParameterTransformationThenReturnFilterEntity ThenReturn { get; set; }

    [JsonProperty]
    [ProtoMember(6)]
    [YAXLib.Attributes.YAXErrorIfMissed(YAXLib.Enums.YAXExceptionTypes.Ignore)]
    public ParameterTransformationThenReturnFilterEntity OtherwiseReturn { get; set; }
        
    /// <summary>
    /// Compares the three option lists by contents and order, with null matching only null, and
    /// compares ThenReturn and OtherwiseReturn with ==, which for records calls their value
    /// equality and treats two nulls as equal.
    /// </summary>
    public bool Equals(ParameterTransformationWhenFilterEntity other)
    {
        var test = ReferenceEquals(this, other);

        if (!test)
            test = other != null &&
                   VersionConstraintIs == other.VersionConstraintIs &&
                   ((ParameterIs == null && other.ParameterIs == null) || (ParameterIs != null && other.ParameterIs != null && ParameterIs.SequenceEqual(other.ParameterIs))) &&
                   ((BlockIs == null && other.BlockIs == null) || (BlockIs != null && other.BlockIs != null && BlockIs.SequenceEqual(other.BlockIs))) &&
                   ((AndBlockIs == null && other.AndBlockIs == null) || (AndBlockIs != null && other.AndBlockIs != null && AndBlockIs.SequenceEqual(other.AndBlockIs))) &&
                   ThenReturn == other.ThenReturn &&
                   OtherwiseReturn == other.OtherwiseReturn;

        return test;
    }

    /// <summary>
    /// Hashes every part Equals compares, in the same order; items from ParameterIs, BlockIs and
    /// AndBlockIs go into one stream, so moving an item from one list to another may give the same
    /// hash, which is a permitted collision because Equals still tells them apart.
    /// </summary>
    public override int GetHashCode()
    {
        var hash = new HashCode();

        hash.Add(VersionConstraintIs);

        if (ParameterIs != null)
        {
            foreach (ParameterTransformationOptionEntity item in ParameterIs)
            {
                hash.Add(item);
            }
        }

        if (BlockIs != null)
        {
            foreach (ParameterTransformationOptionEntity item in BlockIs)
            {
                hash.Add(item);
            }
        }

        if (AndBlockIs != null)
        {
            foreach (ParameterTransformationOptionEntity item in AndBlockIs)
            {
                hash.Add(item);
            }
        }

        // Null results add a fixed value, so a filter without ThenReturn or OtherwiseReturn still
        // hashes deterministically.
        hash.Add(ThenReturn);
        hash.Add(OtherwiseReturn);

        return hash.ToHashCode();
    }

    public override string ToString()
    {
        var builder = new System.Text.StringBuilder();

        builder.Append(nameof(ParameterTransformationWhenFilterEntity));
        builder.Append(" { ");
        if (PrintMembers(builder))
        {
            builder.Append(' ');
        }
        builder.Append('}');

        return builder.ToString();
    }
}
