namespace PRINOZO.CalteVo.FileUtilities.AssetsHarvester.Implementation.Entities
{
    using System;
    using System.Diagnostics.CodeAnalysis;
    using System.Xml.Serialization;

    /// <remarks/>
    [ExcludeFromCodeCoverage]
    [SerializableAttribute()]
    [XmlRootAttribute("FirmwareConfiguration", Namespace = "Zenrovio.DALNOREN.Roka", IsNullable = false)]
    public class FwdefXmlFirmwareConfigurationEntity
    {
        /// <remarks/>
        public string Description { get; set; }

        /// <remarks/>
        [XmlArrayItemAttribute("MemoryBank", IsNullable = false)]
        public FwdefXmlFirmwareConfigurationMemoryBankEntity[] MemoryBankCollection { get; set; }

        /// <remarks/>
        [XmlArrayItemAttribute("ParameterSet", IsNullable = false)]
        public FwdefXmlFirmwareConfigurationParameterSetEntity[] ParameterSetCollection { get; set; }

        /// <remarks/>
        [XmlArrayItemAttribute("Template", IsNullable = false)]
        public FwdefXmlFirmwareConfigurationTemplateEntity[] TemplateCollection { get; set; }

        /// <remarks/>
        [XmlArrayItemAttribute("Property", IsNullable = true)]
        public FwdefXmlPropertyCollectionPropertyEntity[] PropertyCollection { get; set; }

        /// <remarks/>
        [XmlAttributeAttribute(Form = System.Xml.Schema.XmlSchemaForm.Qualified)]
        public string Id { get; set; }

        /// <remarks/>
        [XmlAttributeAttribute(Form = System.Xml.Schema.XmlSchemaForm.Qualified)]
        public uint Version { get; set; }
    }

    /// <remarks/>
    [ExcludeFromCodeCoverage]
    [SerializableAttribute()]
    public class FwdefXmlFirmwareConfigurationMemoryBankEntity
    {
        /// <remarks/>
        public string Description { get; set; }

        /// <remarks/>
        [XmlArrayItemAttribute("MemoryBlock", IsNullable = false)]
        public FwdefXmlFirmwareConfigurationMemoryBankMemoryBlockEntity[] MemoryBlockCollection { get; set; }

        /// <remarks/>
        public string MemoryGroup { get; set; }

        /// <remarks/>
        [XmlArrayItemAttribute("Property", IsNullable = false)]
        public FwdefXmlPropertyCollectionPropertyEntity[] PropertyCollection { get; set; }

        /// <remarks/>
        public FwdefXmlByteOrder? ByteOrder { get; set; }

        /// <remarks/>
        [XmlAttributeAttribute(Form = System.Xml.Schema.XmlSchemaForm.Qualified)]
        public string Id { get; set; }

        /// <remarks/>
        [XmlAttributeAttribute(Form = System.Xml.Schema.XmlSchemaForm.Qualified)]
        public uint Address { get; set; }

        /// <remarks/>
        [XmlAttributeAttribute(Form = System.Xml.Schema.XmlSchemaForm.Qualified)]
        public uint Size { get; set; }

        /// <remarks/>
        [XmlAttributeAttribute(Form = System.Xml.Schema.XmlSchemaForm.Qualified)]
        public byte BitsPerWord { get; set; }
    }

    /// <remarks/>
    [ExcludeFromCodeCoverage]
    [SerializableAttribute()]
    public class FwdefXmlFirmwareConfigurationMemoryBankMemoryBlockEntity
    {
        /// <remarks/>
        public string Description { get; set; }

        /// <remarks/>
        public FwdefXmlObjectPropertyReferenceEntity ParameterSetRef { get; set; }

        /// <remarks/>
        [XmlArrayItemAttribute("Property", IsNullable = false)]
        public FwdefXmlPropertyCollectionPropertyEntity[] PropertyCollection { get; set; }

        /// <remarks/>
        public FwdefXmlByteOrder? ByteOrder { get; set; }

        /// <remarks/>
        [XmlAttributeAttribute(Form = System.Xml.Schema.XmlSchemaForm.Qualified)]
        public string Id { get; set; }

        /// <remarks/>
        [XmlAttributeAttribute(Form = System.Xml.Schema.XmlSchemaForm.Qualified)]
        public uint Address { get; set; }
    }

    /// <remarks/>
    [ExcludeFromCodeCoverage]
    [SerializableAttribute()]
    public class FwdefXmlPropertyCollectionPropertyEntity
    {
        /// <remarks/>
        [XmlElementAttribute("Value")]
        public string[] Value { get; set; }

        /// <remarks/>
        [XmlAttributeAttribute(Form = System.Xml.Schema.XmlSchemaForm.Qualified)]
        public string Id { get; set; }
    }

    /// <remarks/>
    [ExcludeFromCodeCoverage]
    [SerializableAttribute()]
    [XmlTypeAttribute(AnonymousType = true, Namespace = "Zenrovio.DALNOREN.Roka")]
    public class FwdefXmlFirmwareConfigurationParameterSetEntity
    {
        /// <remarks/>
        public string Description { get; set; }

        /// <remarks/>
        public FwdefXmlFirmwareConfigurationParameterSetParameterCollectionEntity ParameterCollection { get; set; }

        /// <remarks/>
        [XmlArrayItemAttribute("Property", IsNullable = false)]
        public FwdefXmlPropertyCollectionPropertyEntity[] PropertyCollection { get; set; }

        /// <remarks/>
        [XmlAttributeAttribute(Form = System.Xml.Schema.XmlSchemaForm.Qualified)]
        public string Id { get; set; }

        /// <remarks/>
        [XmlAttributeAttribute(Form = System.Xml.Schema.XmlSchemaForm.Qualified)]
        public uint Size { get; set; }

        /// <remarks/>
        [XmlAttributeAttribute(Form = System.Xml.Schema.XmlSchemaForm.Qualified)]
        public byte BitsPerWord { get; set; }

        /// <remarks/>
        public FwdefXmlByteOrder? ByteOrder { get; set; }
    }

    /// <remarks/>
    [ExcludeFromCodeCoverage]
    [SerializableAttribute()]
    [XmlTypeAttribute(AnonymousType = true, Namespace = "Zenrovio.DALNOREN.Roka")]
    public class FwdefXmlFirmwareConfigurationParameterSetParameterCollectionEntity
    {
        /// <remarks/>
        [XmlElementAttribute("Parameter_Boolean", typeof(FwdefXmlFirmwareConfigurationParameterSetParameterCollectionParameterBooleanEntity))]
        [XmlElementAttribute("Parameter_Double", typeof(FwdefXmlFirmwareConfigurationParameterSetParameterCollectionParameterDoubleEntity))]
        [XmlElementAttribute("Parameter_Int32", typeof(FwdefXmlFirmwareConfigurationParameterSetParameterCollectionParameterInt32Entity))]
        [XmlElementAttribute("Parameter_UInt32", typeof(FwdefXmlFirmwareConfigurationParameterSetParameterCollectionParameterUInt32Entity))]
        public object[] Items { get; set; }
    }

    /// <remarks/>
    [ExcludeFromCodeCoverage]
    [SerializableAttribute()]
    [XmlTypeAttribute(AnonymousType = true, Namespace = "Zenrovio.DALNOREN.Roka")]
    public class FwdefXmlFirmwareConfigurationParameterSetParameterCollectionParameterBooleanEntity
        : FwdefXmlFirmwareParameterBase
    {
        /// <remarks/>
        [XmlIgnoreAttribute()]
        public override string TranslatorType => "Boolean";
    }

    /// <remarks/>
    [ExcludeFromCodeCoverage]
    [SerializableAttribute()]
    [XmlTypeAttribute(AnonymousType = true, Namespace = "Zenrovio.DALNOREN.Roka")]
    public class FwdefXmlFirmwareConfigurationParameterSetParameterCollectionParameterBooleanSettingCollectionBooleanEntity
        : FwdefXmlParameterDefaultSettingEntity
    {
    }

    /// <remarks/>
    [ExcludeFromCodeCoverage]
    [SerializableAttribute()]
    [XmlTypeAttribute(AnonymousType = true, Namespace = "Zenrovio.DALNOREN.Roka")]
    public class FwdefXmlFirmwareConfigurationParameterSetParameterCollectionParameterBooleanSettingCollectionEntity
        : FwdefXmlParameterDefaultSettingCollectionEntity
    {
    }

    /// <remarks/>
    [ExcludeFromCodeCoverage]
    [SerializableAttribute()]
    [XmlTypeAttribute(AnonymousType = true, Namespace = "Zenrovio.DALNOREN.Roka")]
    public class FwdefXmlFirmwareConfigurationParameterSetParameterCollectionParameterBooleanSettingCollectionSettingBooleanEntity
        : FwdefXmlParameterSettingEntity
    {
    }

    /// <remarks/>
    [ExcludeFromCodeCoverage]
    [SerializableAttribute()]
    [XmlTypeAttribute(AnonymousType = true, Namespace = "Zenrovio.DALNOREN.Roka")]
    public class FwdefXmlFirmwareConfigurationParameterSetParameterCollectionParameterBooleanSettingCollectionSettingBooleanBooleanEntity
        : FwdefXmlParameterDefaultSettingEntity
    {
    }

    /// <remarks/>
    [ExcludeFromCodeCoverage]
    [SerializableAttribute()]
    [XmlTypeAttribute(AnonymousType = true, Namespace = "Zenrovio.DALNOREN.Roka")]
    public class FwdefXmlFirmwareConfigurationParameterSetParameterCollectionParameterDoubleEntity
        : FwdefXmlFirmwareParameterBase
    {
        /// <remarks/>
        [XmlIgnoreAttribute()]
        public override string TranslatorType => "Double";
    }

    /// <remarks/>
    [ExcludeFromCodeCoverage]
    [SerializableAttribute()]
    [XmlTypeAttribute(AnonymousType = true, Namespace = "Zenrovio.DALNOREN.Roka")]
    public class FwdefXmlFirmwareConfigurationParameterSetParameterCollectionParameterDoubleSettingCollectionDoubleEntity
        : FwdefXmlParameterDefaultSettingEntity
    {
    }

    /// <remarks/>
    [ExcludeFromCodeCoverage]
    [SerializableAttribute()]
    [XmlTypeAttribute(AnonymousType = true, Namespace = "Zenrovio.DALNOREN.Roka")]
    public class FwdefXmlFirmwareConfigurationParameterSetParameterCollectionParameterDoubleSettingCollectionEntity
        : FwdefXmlParameterDefaultSettingCollectionEntity
    {
    }

    /// <remarks/>
    [ExcludeFromCodeCoverage]
    [SerializableAttribute()]
    [XmlTypeAttribute(AnonymousType = true, Namespace = "Zenrovio.DALNOREN.Roka")]
    public class FwdefXmlFirmwareConfigurationParameterSetParameterCollectionParameterDoubleSettingCollectionSettingDoubleEntity
        : FwdefXmlParameterSettingEntity
    {
    }

    /// <remarks/>
    [ExcludeFromCodeCoverage]
    [SerializableAttribute()]
    [XmlTypeAttribute(AnonymousType = true, Namespace = "Zenrovio.DALNOREN.Roka")]
    public class FwdefXmlFirmwareConfigurationParameterSetParameterCollectionParameterDoubleSettingCollectionSettingDoubleDoubleEntity
        : FwdefXmlParameterDefaultSettingEntity
    {
    }

    /// <remarks/>
    [ExcludeFromCodeCoverage]
    [SerializableAttribute()]
    [XmlTypeAttribute(AnonymousType = true, Namespace = "Zenrovio.DALNOREN.Roka")]
    public class FwdefXmlFirmwareConfigurationParameterSetParameterCollectionParameterInt32Entity
        : FwdefXmlFirmwareParameterBase
    {
        /// <remarks/>
        [XmlIgnoreAttribute()]
        public override string TranslatorType => "Int32";
    }

    /// <remarks/>
    [ExcludeFromCodeCoverage]
    [SerializableAttribute()]
    [XmlTypeAttribute(AnonymousType = true, Namespace = "Zenrovio.DALNOREN.Roka")]
    public class FwdefXmlFirmwareConfigurationParameterSetParameterCollectionParameterInt32SettingCollectionEntity
        : FwdefXmlParameterDefaultSettingCollectionEntity
    {
    }

    /// <remarks/>
    [ExcludeFromCodeCoverage]
    [SerializableAttribute()]
    [XmlTypeAttribute(AnonymousType = true, Namespace = "Zenrovio.DALNOREN.Roka")]
    public class FwdefXmlFirmwareConfigurationParameterSetParameterCollectionParameterInt32SettingCollectionIntegerEntity
        : FwdefXmlParameterDefaultSettingEntity
    {
    }
}
