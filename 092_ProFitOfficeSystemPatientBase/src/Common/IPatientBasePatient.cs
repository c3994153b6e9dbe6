/*
 * Declares the read side of a patient record: identity and personal data, its sessions with a
 * separate count, its place among linked parent and child patients, a settable selection flag, and
 * a call for fuller details.
 */
using System;
using System.Collections.Generic;

namespace ProFit.OfficeSystem.PatientBase.Common
{
    /// <summary>
    /// A patient (client) of the PatientBase database, with its linked children and its sessions.
    /// </summary>
    public interface IPatientBasePatient
    {
        DateTime BirthDate { get; }
        DateTime CreateDate { get; }
        string FirstName { get; }
        short Gender { get; }
        Guid ID { get; }
        string LastName { get; }
        IList<IPatientBaseSession> Sessions { get; }
        /// <summary>
        /// This interface does not tie SessionCount to the length of Sessions.
        /// </summary>
        int SessionCount { get; }
        Guid ParentId { get; }
        bool HasChildren { get; }
        bool HasParent { get; }
        bool IsSelected { get; set; }
        IReadOnlyList<IPatientBasePatient> Children { get; }
        bool IsLocal { get; }
        bool ImportedFromPh { get; }

        IPatientBasePatientDataContainer GetPatientDetails();
    }
}
