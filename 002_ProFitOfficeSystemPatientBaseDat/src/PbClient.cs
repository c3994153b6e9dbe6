/*
 * Holds one client record as read from the source. ImportClients replaces Id with a value derived
 * from SourceId, and InsertClient maps the properties to stored-procedure parameters, encrypting
 * the contact and identity fields. Birthdate, unlinked and merged-with-parent each carry a
 * separate WasNull flag, because a bool or DateTime cannot itself be null.
 */
using System;
using ProFit.OfficeSystem.PatientBase.Data.Common;

namespace ProFit.OfficeSystem.PatientBase.Data.Import;

internal class PbClient : IPbClient
{
    public Guid               Id                       { get; set; }
    public string             SourceId                 { get; set; }
    /// <summary>
    /// Guid.Empty means the client has no parent, and InsertClient then omits the parentId
    /// parameter.
    /// </summary>
    public Guid               ParentId                 { get; set; }
    public Guid               CompanyId                { get; set; }
    public string             FirstName                { get; set; }
    public string             LastName                 { get; set; }
    public string             MiddleName               { get; set; }
    public Gender             Gender                   { get; set; }
    public DateTime           BirthDate                { get; set; }
    /// <summary>
    /// When true, BirthDate is ignored and only the no-birthdate flags are sent.
    /// </summary>
    public bool               BirthdateWasNull         { get; set; }
    public string             SocialSecurityNumber     { get; set; }
    public string             HomePhone                { get; set; }
    public string             MobilePhone              { get; set; }
    public string             WorkPhone                { get; set; }
    public string             AddressLine1             { get; set; }
    public string             AddressLine2             { get; set; }
    public string             City                     { get; set; }
    public string             State                    { get; set; }
    public string             PostalCode               { get; set; }
    public string             Country                  { get; set; }
    public string             EmailAddress             { get; set; }
    public string             Occupation               { get; set; }
    public string             Comments                 { get; set; }
    public bool               Active                   { get; set; }
    public ILastModifiedBy    LastModifiedBy           { get; set; }
    public DateTime           LastModifiedDate         { get; set; }
    public bool               Unlinked                 { get; set; }
    public bool               MergedWithParent         { get; set; }
    public Guid               MachineId                { get; set; }
    /// <summary>
    /// Guid.Empty means the value is not set, and the originalMachineId parameter is then omitted.
    /// </summary>
    public Guid               OriginalMachineId        { get; set; }
    public bool               ImportedFromPh           { get; set; }
    public bool               HasChildren              { get; set; }
    public bool               MergedWithParentWasNull  { get; set; }
    public bool               UnlinkedWasNull          { get; set; }
    /// <summary>
    /// default(DateTime) means the client has no action date. Otherwise InsertClient sends the
    /// later of this and LastModifiedDate as the recent activity date.
    /// </summary>
    public DateTime           MostRecentActionDate     { get; set; }
    public bool               IsLocal                  { get; set; }
    public int                SessionCount             { get; set; }
}
