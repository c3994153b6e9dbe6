namespace PRINOZO.FCP.Protocols.Piccolo.Factories
{
    /// <summary>
    /// Creates the V1 form of the command that reads the device's exception status.
    /// </summary>
    public interface IReadDeviceExceptionStatusCommandFactoryV1 : IReadDeviceExceptionStatusCommandFactory
    {
    }
}
