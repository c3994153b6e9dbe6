/*
 * Distinguishes a cloud database from a local one; the ProHear32 provider starts with Local.
 */
namespace ProFit.OfficeSystem.PatientBase.Data.Import
{
    public enum DatabaseType
    {
        Cloud,
        Local
    }
}
