/*
 * Holds the editable fields of a patient record: names, birth date, gender, address, contact
 * numbers, occupation, social security number and comments.
 */
using System;

namespace ProFit.OfficeSystem.PatientBase.Common
{
    /// <summary>
    /// The details of a PatientBase patient as they are edited and stored.
    /// </summary>
    public interface IPatientBasePatientDataContainer
    {
        string FirstName { get; set; }
        string MiddleName { get; set; }
        string LastName { get; set; }
        /// <summary>
        /// Nullable, so an unknown birth date is null.
        /// </summary>
        DateTime? BirthDate { get; set; }
        /// <summary>
        /// Gender is kept as a plain int.
        /// </summary>
        int Gender { get; set; }
        string AddressLine1 { get; set; }
        string AddressLine2 { get; set; }
        string City { get; set; }
        string State { get; set; }
        string PostalCode { get; set; }
        string Country { get; set; }
        string EmailAddress { get; set; }
        string HomePhone { get; set; }
        string WorkPhone { get; set; }
        string MobilePhone { get; set; }
        string Occupation { get; set; }
        string SocialSecurityNumber { get; set; }
        string Comments { get; set; }
    }
}
