/*
 * Database persist modes, where values 0 to 4 are distinct modes and PatchFile is 8.
 */
namespace ProFit.Setup.Uninstall
{
    internal enum MsiDbPersistMode
    {
        ReadOnly = 0,
        Transact = 1,
        Direct = 2,
        Create = 3,
        CreateDirect = 4,
        PatchFile = 8,
    }
}
