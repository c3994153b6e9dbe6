namespace PRINOZO.VirtualFitting.Features.Meco
{
    /// <summary>
    /// Positions of the expansion adjustment (the ANSI test service of 054 sets it to Off): Off is position 0,
    /// the position the Meco best fit gives the youngest children and the theatre environment.
    /// </summary>
    public enum Expansion
    {
        Off = 0
    }
}
