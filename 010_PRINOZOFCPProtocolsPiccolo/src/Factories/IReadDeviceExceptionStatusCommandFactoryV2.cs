namespace PRINOZO.FCP.Protocols.Piccolo.Factories
{
    /// <summary>
    /// Creates the V2 form of the command that reads the device's exception status.
    /// </summary>
    public interface IReadDeviceExceptionStatusCommandFactoryV2 : IReadDeviceExceptionStatusCommandFactory
    {
    }
}
