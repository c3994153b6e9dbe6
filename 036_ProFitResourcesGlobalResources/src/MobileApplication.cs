/*
 * Closed string enumeration of mobile application names. The constructor is private, so the static
 * readonly fields are the only instances, each built from its display name.
 */
using PRINOZO.Common.ComponentFramework.Data;

namespace ProFit.Resources.GlobalResources;

/// <summary>
/// Enumeration of supported mobile applications.
/// </summary>
public class MobileApplication : StringEnumerationBase<MobileApplication>
{
    public static readonly MobileApplication MyZenrovio = new MobileApplication("My Zenrovio");

    public static readonly MobileApplication MyBrarilio = new MobileApplication("My Brarilio");

    public static readonly MobileApplication HearCircle = new MobileApplication("Hear Circle");

    public static readonly MobileApplication BrineDex3 = new MobileApplication("BrineDex3");

    public static readonly MobileApplication Telriria = new MobileApplication("Telriria");

    public static readonly MobileApplication SyleVo = new MobileApplication("SyleVo");

    public static readonly MobileApplication MyGallaVik = new MobileApplication("My GallaVik");

    /// <summary>
    /// Private, so no other values can be created outside this class; names are stored exactly as
    /// written, spaces included.
    /// </summary>
    private MobileApplication(string name) : base(name)
    {
    }
}
