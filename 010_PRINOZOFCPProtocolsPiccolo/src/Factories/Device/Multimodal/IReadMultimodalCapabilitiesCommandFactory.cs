using PRINOZO.FCP.Protocols.Piccolo.Capabilities;

namespace PRINOZO.FCP.Protocols.Piccolo.Factories.Device.Multimodal
{
    /// <summary>
    /// Creates the command that reads which multimodal commands the device supports.
    /// </summary>
    public interface IReadMultimodalCapabilitiesCommandFactory : ICapabilitiesCommandFactory
    {
    }
}
