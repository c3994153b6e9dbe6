using System;
using System.Runtime.Serialization;

namespace ProFit.OfficeSystem.PatientBase.Data.Common
{
    /// <summary>
    /// This interface exposes Client data from the patient base.
    /// </summary>
    public interface IClient
    {
        /// <summary>
        /// the Id of this Client.  This is a GUID.
        /// </summary>
        [DataMember]
        Guid Id { get; set; }

        /// <summary>
        /// In the case of merged Clients, only
        /// the Child will have a ParentId.  This Id
        /// is to used to see which client this Client
        /// is merged into.
        /// </summary>
        [DataMember]
        Guid ParentId { get; set; }

        /// <summary>
        /// The Client table Companyid
        /// </summary>
        [DataMember]
        Guid CompanyId { get; set; }

        /// <summary>
        /// First name of this client.
        /// </summary>
        [DataMember]
        string FirstName { get; set; }
        /// <summary>
        /// Last name of this client.
        /// </summary>
        [DataMember]
        string LastName { get; set; }

        /// <summary>
        /// Middle name of this client.
        /// </summary>
        [DataMember]
        string MiddleName { get; set; }

        /// <summary>
        /// Gender of this client
        /// </summary>
        [DataMember]
        Gender Gender { get; set; }

        /// <summary>
        /// Birth date of this client
        /// </summary>
        [DataMember]
        DateTime BirthDate { get; set; }

        /// <summary>
        /// The street address of this client.
        /// </summary>
        [DataMember]
        string AddressLine1 { get; set; }

        /// <summary>
        /// The second address line of this client.
        /// </summary>
        [DataMember]
        string AddressLine2 { get; set; }

        /// <summary>
        /// The city of the address of this client.
        /// </summary>
        [DataMember]
        string City { get; set; }

        /// <summary>
        /// The state of the address of this
        /// client.
        /// </summary>
        [DataMember]
        string State { get; set; }

        /// <summary>
        /// The country of the address of this
        /// client.
        /// </summary>
        [DataMember]
        string Country { get; set; }

        /// <summary>
        /// The postal, or zip, code of the address
        /// of this client.
        /// </summary>
        [DataMember]
        string PostalCode { get; set; }

        /// <summary>
        /// The social security number.
        /// </summary>
        [DataMember]
        string SocialSecurityNumber { get; set; }

        /// <summary>
        /// The occupation.
        /// </summary>
        [DataMember]
        string Occupation { get; set; }

        /// <summary>
        /// The home phone number.
        /// </summary>
        [DataMember]
        string HomePhone { get; set; }

        /// <summary>
        /// The mobile phone number.
        /// </summary>
        [DataMember]
        string MobilePhone { get; set; }

        /// <summary>
        /// The work phone number.
        /// </summary>
        [DataMember]
        string WorkPhone { get; set; }

        /// <summary>
        /// The client's email address.
        /// </summary>
        [DataMember]
        string EmailAddress { get; set; }

        /// <summary>
        /// Any comments added about this client.
        /// </summary>
        [DataMember]
        string Comments { get; set; }

        /// <summary>
        /// Indicates whether this client is active
        /// or not
        /// </summary>
        [DataMember]
        bool Active { get; set; }

        /// <summary>
        /// Information about who modified this client last.
        /// </summary>
        [DataMember]
        ILastModifiedBy LastModifiedBy { get; set; }

        /// <summary>
        /// The timestamp of the last time that this
        /// client was modified.
        /// </summary>
        [DataMember]
        DateTime LastModifiedDate { get; set; }

        /// <summary>
        /// Indicates whether this Client was unlinked from
        /// another client.
        ///
        /// Unlinked client are presented in the patient list
        /// in a different color.
        /// </summary>
        [DataMember]
        bool Unlinked { get; set; }

        /// <summary>
        /// Indicates whether this client has any merged
        /// children.
        /// </summary>
        [DataMember]
        bool HasChildren { get; set; }
        /// <summary>
        /// Whether the client record exists only in the local database; its meaning comes from the
        /// implementers.
        /// </summary>
        [DataMember]
        bool IsLocal { get; set; }

        /// <summary>
        /// Indicates whether the client record was imported from Patient Base.
        /// Normal PPL clients will have a value of false.
        /// </summary>
        [DataMember]
        bool ImportedFromPh { get; set; }

        /// <summary>
        /// The count of the number of sessions (actions) for this client.
        /// </summary>
        [DataMember]
        int SessionCount { get; set; }
    }
}
