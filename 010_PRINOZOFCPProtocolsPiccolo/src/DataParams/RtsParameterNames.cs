namespace PRINOZO.FCP.Protocols.Piccolo.DataParams
{
    /// <summary>
    /// Names of the logical parameters that the Rts commands and events provide.
    /// </summary>
    public static class RtsParameterNames
    {
        public const string RequestData = "Rts.RequestData";
    }
}
