using PRINOZO.Fitting.Services.Framework;

namespace PRINOZO.Fitting.Services.Correction
{
    /// <summary>
    /// A fitting service that corrects the parameter values of a live aid.
    /// </summary>
    public interface ILiveCorrectionService : IFittingService
    {
    }
}
