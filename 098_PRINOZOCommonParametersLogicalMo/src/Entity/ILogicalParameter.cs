using PRINOZO.Common.Parameters.MemoryModel.Entity;

namespace PRINOZO.Common.Parameters.LogicalModel.Entity
{
    /// <summary>
    /// A parameter of a logical group: its value type, bit layout and element count.
    /// </summary>
    public interface ILogicalParameter : ILogicalParameterEntityInstance
    {
        ParameterType DecodedType { get; }

        IParameterProperties Properties { get; }

        bool IsReadOnly { get; }

        int ElementCount { get; }

        ILogicalParameterGroup ParameterGroup { get; }
    }
}
