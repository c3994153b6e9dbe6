using System;

namespace PRINOZO.Common.EAModel.Constants
{
    /// <summary>
    /// A constant that a constant set registers under its interface and target.
    /// </summary>
    public interface IConstantSetProvider
    {
        ConstantTargets ConstantTargets { get; }

        Type ConstantSetInterface { get; }
    }
}
