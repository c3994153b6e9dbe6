namespace PRINOZO.Common.Parameters.LogicalModel.Entity
{
    /// <summary>
    /// What is known of a context (a memory, the system settings, an indicator...) apart from its groups.
    /// </summary>
    public interface ILogicalParameterContextMetadata : ILogicalParameterEntityInstance
    {
        bool AfsFile { get; }

        bool IsPersistent { get; }
    }
}
