using System;

namespace ProFit.OfficeSystem.PatientBase.Common
{
    /// <summary>
    /// The current patient as the module API hands it on.
    /// </summary>
    public interface IPatient : IEntity
    {
        Guid Id { get; }
        DateTime BirthDate { get; }
        DateTime CreateDate { get; }
        string FirstName { get; }
        short Gender { get; }
        string LastName { get; }
        ISessions Sessions { get; }
    }
}
