/*
 * Maps a LogicalParameterInterface XML document onto a tree of classes that XmlSerializer fills in
 * and writes back, with no logic of their own. The root holds one device class, which holds one
 * family, which holds one configuration. The configuration holds three lists: contexts, parameter
 * groups and enumeration definitions. A context refers to parameter groups only by name and index
 * text, and nothing in these classes resolves such a name to a group object. Each parameter
 * chooses its data type by the element name it uses, and enumeration items carry their value as
 * element text.
 */
namespace PRINOZO.CalteVo.FileUtilities.AssetsHarvester.Implementation.Entities
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics.CodeAnalysis;
    using System.Xml.Serialization;

    /// <summary>
    /// XmlSerializer rejects the document unless the root element is named
    /// LogicalParameterInterface in the Zenrovio.CYNORIA.PiccoloInterface.8 namespace. Every nested type
    /// repeats this namespace, so a schema version change must be made in all of them together.
    /// </summary>
    [SerializableAttribute]
    [ExcludeFromCodeCoverage]
    [XmlRootAttribute("LogicalParameterInterface", Namespace = "Zenrovio.CYNORIA.PiccoloInterface.8", IsNullable = false)]
    public class LogicalParameterInterfaceEntity
    {
        /// <summary>
        /// Read from the root's id attribute and kept as a string, so any text is accepted, unlike
        /// the numeric id attributes further down, which must parse.
        /// </summary>
        [XmlAttributeAttribute("id")]
        public string Id { get; set; }

        [XmlAttributeAttribute("name")]
        public string Name { get; set; }

        /// <summary>
        /// A property with no attribute mapping is read from a child element named after the
        /// property, here Description; if that element is absent the property stays null.
        /// </summary>
        public string Description { get; set; }

        /// <summary>
        /// Single DeviceClass child element; when it is absent this stays null and nothing below it
        /// in the chain is read.
        /// </summary>
        public DeviceClassEntity DeviceClass { get; set; }
    }

    /// <remarks/>
    [SerializableAttribute]
    [ExcludeFromCodeCoverage]
    [XmlTypeAttribute(AnonymousType = true, Namespace = "Zenrovio.CYNORIA.PiccoloInterface.8")]
    public class DeviceClassEntity
    {
        /// <summary>
        /// Unlike the root id, this must parse as an int: text such as "abc" makes Deserialize
        /// throw InvalidOperationException, and a missing attribute leaves 0.
        /// </summary>
        [XmlAttributeAttribute("id")]
        public int Id { get; set; }

        [XmlAttributeAttribute("name")]
        public string Name { get; set; }

        public string Description { get; set; }

        /// <summary>
        /// Continues the one-path chain root → DeviceClass → LpiFamily → LpiConfiguration; each
        /// level holds exactly one child object, not a list.
        /// </summary>
        public LpiFamilyEntity LpiFamily { get; set; }
    }

    /// <remarks/>
    [SerializableAttribute]
    [ExcludeFromCodeCoverage]
    [XmlTypeAttribute(AnonymousType = true, Namespace = "Zenrovio.CYNORIA.PiccoloInterface.8")]
    public class LpiFamilyEntity
    {
        [XmlAttributeAttribute("id")]
        public int Id { get; set; }

        [XmlAttributeAttribute("name")]
        public string Name { get; set; }

        public string Description { get; set; }

        public LpiConfigurationEntity LpiConfiguration { get; set; }
    }

    /// <remarks/>
    [SerializableAttribute]
    [ExcludeFromCodeCoverage]
    [XmlTypeAttribute(AnonymousType = true, Namespace = "Zenrovio.CYNORIA.PiccoloInterface.8")]
    public class LpiConfigurationEntity
    {
        /// <summary>
        /// Minor, major and identifier are int attributes; a missing one reads as 0, so 0 cannot be
        /// told apart from absent.
        /// </summary>
        [XmlAttributeAttribute("minor")]
        public int Minor { get; set; }

        [XmlAttributeAttribute("major")]
        public int Major { get; set; }

        [XmlAttributeAttribute("identifier")]
        public int Identifier { get; set; }

        /// <summary>
        /// XmlArrayItem puts the list inside a wrapper element named ContextCollection whose
        /// children must be Context elements; the other two lists below follow the same wrapper
        /// pattern.
        /// </summary>
        [XmlArrayItemAttribute("Context", IsNullable = false)]
        public List<FirmwareConfigurationContextEntity> ContextCollection { get; set; }

        [XmlArrayItemAttribute("ParameterGroup", IsNullable = false)]
        public List<FirmwareConfigurationParameterGroupEntity> ParameterGroupCollection { get; set; }

        [XmlArrayItemAttribute("EnumerationDefinition", IsNullable = false)]
        public List<FirmwareConfigurationEnumerationDefinitionEntity> EnumerationDefinitionCollection { get; set; }
    }

    /// <remarks/>
    [SerializableAttribute]
    [XmlTypeAttribute(AnonymousType = true, Namespace = "Zenrovio.CYNORIA.PiccoloInterface.8")]
    public class FirmwareConfigurationContextEntity
    {
        public string Description { get; set; }

        /// <summary>
        /// Bool elements take XML boolean text, "true", "false", "1" or "0"; anything else such as
        /// "yes" makes deserialization fail.
        /// </summary>
        public bool AfsFile { get; set; }

        public string EngineeringNote { get; set; }

        [XmlAttributeAttribute("name")]
        public string Name { get; set; }

        public bool Persistent { get; set; }

        /// <summary>
        /// Wrapper ParameterGroupSequence containing ParameterGroupReference elements, each naming
        /// a group rather than embedding it.
        /// </summary>
        [XmlArrayItemAttribute("ParameterGroupReference", IsNullable = false)]
        public List<ParameterGroupReferenceSequenceItemEntity> ParameterGroupSequence { get; set; }

        /// <summary>
        /// Attribute parsed as short, so values outside -32768 to 32767 make deserialization fail.
        /// </summary>
        [XmlAttributeAttribute("id")]
        public short Id { get; set; }

        /// <summary>
        /// Byte attribute: 0 to 255 parse, while index="256" or a negative value makes
        /// deserialization fail.
        /// </summary>
        [XmlAttributeAttribute("index")]
        public byte Index { get; set; }
    }

    /// <remarks/>
    [SerializableAttribute]
    [XmlTypeAttribute(Namespace = "Zenrovio.CYNORIA.PiccoloInterface.8")]
    [XmlRootAttribute(Namespace = "Zenrovio.CYNORIA.PiccoloInterface.8", IsNullable = true)]
    public class ParameterGroupReferenceSequenceItemEntity
    {
        [XmlAttributeAttribute("index")]
        public byte Index { get; set; }

        public bool Cacheable { get; set; }

        /// <summary>
        /// Holds the referenced group's name as plain text; no code here checks that a group with
        /// this name exists.
        /// </summary>
        public string ParameterGroupName { get; set; }
    }

    /// <remarks/>
    [SerializableAttribute]
    [XmlTypeAttribute(Namespace = "Zenrovio.CYNORIA.PiccoloInterface.8")]
    [XmlRootAttribute(Namespace = "Zenrovio.CYNORIA.PiccoloInterface.8", IsNullable = true)]
    public class SequenceItemEntity
    {
        [XmlAttributeAttribute("index")]
        public byte Index { get; set; }

        [XmlAttributeAttribute("id")]
        public uint Id { get; set; }

        /// <summary>
        /// XmlText maps the element's inner text, so &lt;Item index="0" id="5"&gt;Off&lt;/Item&gt;
        /// yields Index 0, Id 5 and Value "Off".
        /// </summary>
        [XmlTextAttribute()]
        public string Value { get; set; }
    }

    /// <remarks/>
    [SerializableAttribute]
    [XmlTypeAttribute(AnonymousType = true, Namespace = "Zenrovio.CYNORIA.PiccoloInterface.8")]
    public class FirmwareConfigurationParameterGroupEntity
    {
        public string Description { get; set; }

        public string EngineeringNote { get; set; }

        [XmlElementAttribute("Direction")]
        public string Direction { get; set; }

        /// <summary>
        /// XmlElement on a list means Parameter elements sit directly inside the ParameterGroup
        /// with no wrapper, unlike the Collection lists above.
        /// </summary>
        [XmlElementAttribute("Parameter")]
        public List<FirmwareConfigurationParameterGroupParameterEntity> Parameter { get; set; }

        [XmlAttributeAttribute("id")]
        public uint Id { get; set; }

        [XmlAttributeAttribute("name")]
        public string Name { get; set; }

        /// <summary>
        /// Major and minor are ushort attributes, so 0 to 65535 parse and a negative value fails.
        /// </summary>
        [XmlAttributeAttribute("major")]
        public ushort Major { get; set; }

        [XmlAttributeAttribute("minor")]
        public ushort Minor { get; set; }
    }

    /// <remarks/>
    [SerializableAttribute]
    [XmlTypeAttribute(AnonymousType = true, Namespace = "Zenrovio.CYNORIA.PiccoloInterface.8")]
    public class FirmwareConfigurationParameterGroupParameterEntity
    {
        public string Description { get; set; }

        /// <summary>
        /// ElementCount is a ushort child element; a missing element leaves 0.
        /// </summary>
        public ushort ElementCount { get; set; }

        public string Nickname { get; set; }

        public FirmwareConfigurationParameterGroupParameterDataTypeEntity DataType { get; set; }

        [XmlAttributeAttribute("name")]
        public string Name { get; set; }

        [XmlAttributeAttribute("id")]
        public ushort Id { get; set; }

        [XmlAttributeAttribute("index")]
        public ushort Index { get; set; }
    }

    /// <remarks/>
    [SerializableAttribute]
    [XmlTypeAttribute(AnonymousType = true, Namespace = "Zenrovio.CYNORIA.PiccoloInterface.8")]
    public class FirmwareConfigurationParameterGroupParameterDataTypeEntity
    {
        /// <summary>
        /// The element name selects the class: &lt;FixedPoint&gt; is read as
        /// FixedPointDataTypeEntity, &lt;Utf8&gt; as UTF8DataTypeEntity. On serialization the
        /// runtime type picks the name, and an object of a type not listed here makes Serialize
        /// throw.
        /// </summary>
        [XmlElementAttribute("Utf8", typeof(UTF8DataTypeEntity))]
        [XmlElementAttribute("Boolean", typeof(BooleanDataTypeEntity))]
        [XmlElementAttribute("EnumerationReference", typeof(EnumerationDataTypeEntity))]
        [XmlElementAttribute("FixedPoint", typeof(FixedPointDataTypeEntity))]
        [XmlElementAttribute("Integer", typeof(IntegerDataTypeEntity))]
        [XmlElementAttribute("Byte", typeof(ByteDataTypeEntity))]
        [XmlElementAttribute("DateTime", typeof(DateTimeDataTypeEntity))]
        public object Item { get; set; }
    }

    /// <remarks/>
    [SerializableAttribute]
    [XmlTypeAttribute(AnonymousType = true, Namespace = "Zenrovio.CYNORIA.PiccoloInterface.8")]
    public class BooleanDataTypeEntity
    {
    }

    /// <remarks/>
    [SerializableAttribute]
    [XmlTypeAttribute(AnonymousType = true, Namespace = "Zenrovio.CYNORIA.PiccoloInterface.8")]
    public class UTF8DataTypeEntity
    {
    }

    /// <remarks/>
    [SerializableAttribute]
    [XmlTypeAttribute(AnonymousType = true, Namespace = "Zenrovio.CYNORIA.PiccoloInterface.8")]
    public class EnumerationDataTypeEntity
    {
        /// <summary>
        /// Read from a BitCount child element and written only when BitCountSpecified is true.
        /// </summary>
        public byte BitCount { get; set; }

        /// <summary>
        /// XmlSerializer treats a bool named after a member plus Specified as that member's
        /// presence flag: it sets it to true when BitCount is read and skips writing BitCount when
        /// false, so a caller building this object must set it for BitCount to appear.
        /// </summary>
        [XmlIgnoreAttribute()]
        public bool BitCountSpecified { get; set; }

        public string DefinitionName { get; set; }

        public string EnumerationName { get; set; }
    }

    /// <remarks/>
    [SerializableAttribute]
    [XmlTypeAttribute(AnonymousType = true, Namespace = "Zenrovio.CYNORIA.PiccoloInterface.8")]
    public class FixedPointDataTypeEntity
    {
        public byte SignBitCount { get; set; }

        public byte IntegerBitCount { get; set; }

        public byte FractionalBitCount { get; set; }

        /// <summary>
        /// Normalized bounds are long child elements; nothing here checks that NormalizedMin is not
        /// greater than NormalizedMax.
        /// </summary>
        public long NormalizedMax { get; set; }

        public long NormalizedMin { get; set; }
    }

    /// <remarks/>
    [SerializableAttribute]
    [XmlTypeAttribute(AnonymousType = true, Namespace = "Zenrovio.CYNORIA.PiccoloInterface.8")]
    public class IntegerDataTypeEntity
    {
        public byte SignBitCount { get; set; }

        public byte IntegerBitCount { get; set; }

        public long NormalizedMax { get; set; }

        public long NormalizedMin { get; set; }
    }

    /// <remarks/>
    [SerializableAttribute]
    [XmlTypeAttribute(AnonymousType = true, Namespace = "Zenrovio.CYNORIA.PiccoloInterface.8")]
    public class ByteDataTypeEntity
    {
    }

    /// <remarks/>
    [SerializableAttribute]
    [XmlTypeAttribute(AnonymousType = true, Namespace = "Zenrovio.CYNORIA.PiccoloInterface.8")]
    public class DateTimeDataTypeEntity
    {
    }

    /// <remarks/>
    [SerializableAttribute]
    [XmlTypeAttribute(AnonymousType = true, Namespace = "Zenrovio.CYNORIA.PiccoloInterface.8")]
    public class FirmwareConfigurationEnumerationDefinitionEntity
    {
        public string Description { get; set; }

        [XmlElementAttribute("Enumeration")]
        public List<EnumerationEntity> Enumeration { get; set; }

        /// <summary>
        /// Flat list: each ItemDefinition element directly inside the definition becomes one entry,
        /// with no wrapper element.
        /// </summary>
        [XmlElementAttribute("ItemDefinition")]
        public List<FirmwareConfigurationEnumerationDefinitionItemDefinitionEntity> ItemDefinition { get; set; }

        [XmlAttributeAttribute("id")]
        public uint Id { get; set; }

        [XmlAttributeAttribute("name")]
        public string Name { get; set; }
    }

    /// <remarks/>
    [SerializableAttribute]
    [XmlTypeAttribute(AnonymousType = true, Namespace = "Zenrovio.CYNORIA.PiccoloInterface.8")]
    public class EnumerationEntity
    {
        public byte BitCount { get; set; }

        public string Description { get; set; }

        /// <summary>
        /// Item elements appear directly inside the Enumeration with no wrapper, each read as a
        /// SequenceItemEntity with its index, id and text value.
        /// </summary>
        [XmlElementAttribute("Item")]
        public List<SequenceItemEntity> Item { get; set; }

        [XmlAttributeAttribute("id")]
        public uint Id { get; set; }

        [XmlAttributeAttribute("name")]
        public string Name { get; set; }
    }

    /// <remarks/>
    [SerializableAttribute]
    [XmlTypeAttribute(AnonymousType = true, Namespace = "Zenrovio.CYNORIA.PiccoloInterface.8")]
    public class FirmwareConfigurationEnumerationDefinitionItemDefinitionEntity
    {
        public string Description { get; set; }

        public string Nickname { get; set; }

        [XmlAttributeAttribute("id")]
        public uint Id { get; set; }

        [XmlAttributeAttribute("name")]
        public string Name { get; set; }
    }
}
