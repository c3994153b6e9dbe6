using PRINOZO.VirtualFitting.Services.Framework;

namespace PRINOZO.VirtualFitting.Services.PresetLinking.Factory
{
    /// <summary>
    /// The service that keeps the linked presets of a hearing aid moving together; the component type under which
    /// its factory registers it.
    /// </summary>
    public interface IPresetLinkingService : IVirtualFittingService
    {
    }
}
