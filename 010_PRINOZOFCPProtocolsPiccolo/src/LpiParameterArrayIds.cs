namespace PRINOZO.FCP.Protocols.Piccolo
{
    /// <summary>
    /// LPI parameter arrays read by id (the wireless connection of 111 reads the aid's identity from the first; a guess).
    /// </summary>
    public enum LpiParameterArrayIds : ushort
    {
        IdentityParameterArray = 0,
    }
}
