/*
 * Holds two one-character string constants built from chars 0 and 1; the private constructor
 * prevents instances.
 */
namespace ProFit.Setup.InstallProcess;

internal sealed class MsiAdvertiseProductFlag
{
    public static readonly string MachineAssign = '\0'.ToString();
    public static readonly string UserAssign = '\x0001'.ToString();

    private MsiAdvertiseProductFlag()
    {
    }
}
