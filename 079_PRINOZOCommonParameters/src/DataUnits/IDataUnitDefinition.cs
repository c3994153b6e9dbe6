namespace PRINOZO.Common.DataAccess.DataUnits
{
    /// <summary>
    /// A kind of data file the program reads from its common data folder: the name of its folder and
    /// the version of its format. Every definition lives in this assembly, so a publisher can list
    /// them all.
    /// </summary>
    public interface IDataUnitDefinition
    {
        string Name { get; }

        int Major { get; }

        int Minor { get; }
    }
}
