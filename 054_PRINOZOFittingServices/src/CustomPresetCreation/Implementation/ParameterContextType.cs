namespace PRINOZO.Fitting.Services.CustomPresetCreation.Implementation
{
    /// <summary>
    /// Piccolo parameter contexts, by name (written from its one caller, which takes the length of the name
    /// <c>ActiveMemory</c>; no number is read).
    /// </summary>
    public enum ParameterContextType
    {
        ActiveMemory
    }
}
