using System;

namespace PRINOZO.Common.DataAccess
{
    /// <summary>
    /// Marks a data provider interface whose data comes from the product databases.
    /// </summary>
    [AttributeUsage(AttributeTargets.Interface)]
    public sealed class HiCoreDataAttribute : Attribute
    {
    }
}
