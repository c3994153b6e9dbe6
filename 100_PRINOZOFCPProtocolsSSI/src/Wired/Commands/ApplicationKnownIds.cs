namespace PRINOZO.FCP.Protocols.SSI.Wired.Commands
{
    /// <summary>
    /// Application ids that the device reports and the protocols tell apart.
    /// </summary>
    public static class ApplicationKnownIds
    {
        public const int ILEAR1 = 71;
        public const int C2P1 = 73;
        public const int Royal1 = 76;
        public const int Fireside1 = 77;
        public const int Ouch1 = 81;
        public const int Ange1 = 84;
    }
}
