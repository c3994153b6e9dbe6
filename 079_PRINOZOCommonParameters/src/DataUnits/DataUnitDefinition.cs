namespace PRINOZO.Common.DataAccess.DataUnits
{
    /// <summary>
    /// Base of the data unit definitions: a fixed name and format version.
    /// </summary>
    public abstract class DataUnitDefinition : IDataUnitDefinition
    {
        protected DataUnitDefinition(string name, int major, int minor)
        {
            Name = name;
            Major = major;
            Minor = minor;
        }

        public string Name { get; }

        public int Major { get; }

        public int Minor { get; }

        public override string ToString() => $"{Name} {Major}.{Minor}";
    }
}
