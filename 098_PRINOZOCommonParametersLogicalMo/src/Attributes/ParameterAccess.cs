using System;

namespace PRINOZO.Common.Parameters.LogicalModel.Attributes
{
    /// <summary>
    /// How a provided logical parameter may be used.
    /// </summary>
    [Flags]
    public enum ParameterAccess
    {
        None = 0,
        ReadWrite = 1,
        Script = 2,
        ReadWriteWithEvent = ReadWrite | 4
    }
}
