namespace PRINOZO.TeldeLia.Parameters.Transformations
{
    /// <summary>
    /// One rule that rewrites the firmware parameters of a transformation context (renames,
    /// splits, filters, combines them) before they are named as the program knows them.
    /// </summary>
    public interface ILogicalParameterTransformRule
    {
        /// <summary>Rules run in the order of their phase.</summary>
        LogicalTransformationPhase Phase { get; }

        bool IsApplicableTo(ParameterTransformationContext context);

        void Transform(ParameterTransformationContext context);
    }

    /// <summary>
    /// Rules that name no phase run first; the per-parameter rules (splitting, filtering, memory
    /// renames) run after them.
    /// </summary>
    public enum LogicalTransformationPhase
    {
        Default = 0,

        Parameter,
    }
}
