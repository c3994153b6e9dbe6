namespace PRINOZO.Common.ComponentFramework.Data
{
    /// <summary>
    /// Gives the directory holding the application's common (read-only) data.
    /// </summary>
    public interface ICommonDataPath
    {
        string GetCommonDataPath();
    }
}
