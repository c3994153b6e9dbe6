namespace PRINOZO.FCP.Protocols.Piccolo.Factories.Implementations.Device.AFS
{
    /// <summary>
    /// What the AFS command factories share: the service their commands are sent on (the
    /// Programming service, 0x02, as the generated Afs commands).
    /// </summary>
    public static class AfsCommandFactory
    {
        public const PiccoloServiceType AfsServiceType = PiccoloServiceType.Programming;
    }
}
