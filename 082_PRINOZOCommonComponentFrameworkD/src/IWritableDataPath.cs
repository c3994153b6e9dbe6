namespace PRINOZO.Common.ComponentFramework.Data
{
    /// <summary>
    /// Gives the directory where the application may write its data.
    /// </summary>
    public interface IWritableDataPath
    {
        string GetWritableDataPath();
    }
}
