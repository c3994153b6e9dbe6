namespace PRINOZO.Fitting.Services.Framework
{
    using Common.ComponentFramework.Data;

    /// <summary>
    /// A fitting service that rewrites the values the hearing-aid controller is about to commit.
    /// </summary>
    public interface IParameterTransformingFittingService : IFittingService
    {
        ReadOnlyModeledInstrumentValues TransformParameters(ReadOnlyModeledInstrumentValues instrumentValues);
    }
}
