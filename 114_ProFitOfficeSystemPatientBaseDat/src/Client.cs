namespace ProFit.OfficeSystem.PatientBase.Data
{
    using System;
    using ProFit.OfficeSystem.PatientBase.Data.Common;

    /// <summary>
    /// A patient (client) row as the PatientBase database returns it.
    /// </summary>
    public class Client : IClient
    {
        public Guid Id { get; set; }
        public Guid ParentId { get; set; }
        public Guid CompanyId { get; set; }
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public string MiddleName { get; set; }
        public Gender Gender { get; set; }
        public DateTime BirthDate { get; set; }
        public string AddressLine1 { get; set; }
        public string AddressLine2 { get; set; }
        public string City { get; set; }
        public string State { get; set; }
        public string Country { get; set; }
        public string PostalCode { get; set; }
        public string SocialSecurityNumber { get; set; }
        public string Occupation { get; set; }
        public string HomePhone { get; set; }
        public string MobilePhone { get; set; }
        public string WorkPhone { get; set; }
        public string EmailAddress { get; set; }
        public string Comments { get; set; }
        public bool Active { get; set; }
        public ILastModifiedBy LastModifiedBy { get; set; }
        public DateTime LastModifiedDate { get; set; }
        public bool Unlinked { get; set; }
        public bool HasChildren { get; set; }
        public bool IsLocal { get; set; }
        public bool ImportedFromPh { get; set; }
        public int SessionCount { get; set; }
    }
}
