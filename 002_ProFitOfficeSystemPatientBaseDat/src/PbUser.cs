/*
 * Plain data holder for one user row, filled property by property by the provider's user fetch.
 */
using ProFit.OfficeSystem.PatientBase.Common;
using System;

namespace ProFit.OfficeSystem.PatientBase.Data.Import
{
    internal class PbUser : IPbUser
    {
        public string SourceId { get; set; }
        public string Username { get; set; }
        public string Password { get; set; }
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public PatientBaseRole Role { get; set; }
        public bool EulaSigned { get; set; }
        public Guid LastModifiedBy { get; set; }
        public DateTime LastModifiedDate { get; set; }
        /// <summary>
        /// The provider's user mapping never sets Id; it fills SourceId from the ID column instead.
        /// </summary>
        public Guid Id { get; set; }
        public bool Active { get; set; }
    }
}
