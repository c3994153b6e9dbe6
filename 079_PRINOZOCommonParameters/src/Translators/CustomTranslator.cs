namespace PRINOZO.Common.Parameters.Translators
{
    /// <summary>
    /// Converts the value of one parameter between the form the device stores and the form the
    /// program works with.
    /// </summary>
    public abstract class CustomTranslator
    {
        /// <summary>The element count the converted value has, when it differs from the stored one.</summary>
        public virtual int? OverrideElementCount => null;

        /// <summary>Turns the program's value into the stored one.</summary>
        public abstract object DynamicSerialize(object value);

        /// <summary>Turns the stored value into the program's one.</summary>
        public abstract object DynamicDeserialize(object value);
    }

    public abstract class CustomTranslator<TSerialized, TDeserialized> : CustomTranslator
    {
        public abstract TSerialized Serialize(TDeserialized src);

        public abstract TDeserialized Deserialize(TSerialized src);

        public override object DynamicSerialize(object value) => Serialize((TDeserialized)value);

        public override object DynamicDeserialize(object value) => Deserialize((TSerialized)value);
    }
}
