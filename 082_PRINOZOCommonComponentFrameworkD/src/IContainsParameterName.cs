namespace PRINOZO.Common.ComponentFramework.Data
{
    /// <summary>
    /// A set of parameters that can be asked whether it holds a parameter.
    /// </summary>
    public interface IContainsParameterName
    {
        bool Contains(ParameterIdentifier parameterId);
    }
}
