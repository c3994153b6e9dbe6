using System;
using PRINOZO.TeldeLia.Definition.ProductStructures;

namespace PRINOZO.VirtualFitting.ComponentFramework.Data
{
    /// <summary>
    /// The patient fields the targets are computed from.
    /// </summary>
    public interface IPatientData
    {
        DateTime Birthdate { get; }

        Gender Gender { get; }
    }
}
