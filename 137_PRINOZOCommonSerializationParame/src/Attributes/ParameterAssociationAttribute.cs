using System;

namespace PRINOZO.Common.Serialization.Parameters.Attributes
{
    /// <summary>
    /// Associates a field or property with a device parameter, named alone or within a context.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
    public sealed class ParameterAssociationAttribute : Attribute
    {
        public ParameterAssociationAttribute(string parameterName)
        {
            ParameterName = parameterName;
        }

        public ParameterAssociationAttribute(string contextName, string parameterName)
        {
            ContextName = contextName;
            ParameterName = parameterName;
        }

        public string ParameterName { get; }

        /// <summary>The context the parameter is named in; null for a parameter named alone.</summary>
        public string ContextName { get; }

        /// <summary>False for a parameter that a device may lack; true by default.</summary>
        public bool Required { get; set; } = true;
    }
}
