namespace PRINOZO.Common.Parameters.LogicalModel.Attributes
{
    /// <summary>
    /// What a provided logical parameter stands for.
    /// </summary>
    public enum ParameterLogicalTypes
    {
        ScriptParameter,
        ScriptCommand,
        Event
    }
}
