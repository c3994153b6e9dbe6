using System;

namespace PRINOZO.Common.Parameters.LogicalModel.Attributes
{
    /// <summary>
    /// Marks a command or event interface as the provider of the named logical parameter.
    /// </summary>
    [AttributeUsage(AttributeTargets.Interface | AttributeTargets.Class, AllowMultiple = true)]
    public sealed class ParameterProviderAttribute : Attribute
    {
        public ParameterProviderAttribute(string name, ParameterLogicalTypes logicalType, ParameterAccess access)
        {
            Name = name;
            LogicalType = logicalType;
            Access = access;
        }

        public string Name { get; }

        public ParameterLogicalTypes LogicalType { get; }

        public ParameterAccess Access { get; }
    }
}
