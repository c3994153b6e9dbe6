using System;

namespace PRINOZO.FCP.Protocols.Piccolo
{
    /// <summary>
    /// Names a version of the data provider set that an assembly's marked frames belong to.
    /// </summary>
    [AttributeUsage(AttributeTargets.Assembly, AllowMultiple = true)]
    public sealed class GenerateDataProviderVersionAttribute : Attribute
    {
        public string Name { get; set; }
    }
}
