using PRINOZO.VirtualFitting.Features.Framework;

namespace PRINOZO.VirtualFitting.Services.Framework
{
    /// <summary>
    /// A virtual fitting service that corrects parameter values after each deserialization; the virtual hearing aid
    /// factory hands these services to the feature serialization orchestrator as its parameter corrections.
    /// </summary>
    public interface IPostDeserializationCorrectionService : IVirtualFittingService, IParameterCorrection
    {
    }
}
