/*
 * Carries four values: its own id, a client id, a user id and a use date.
 */
using System;

namespace ProFit.OfficeSystem.PatientBase.Data.Import;

public class PbClientsRecent : IPbClientsRecent
{
    public Guid     Id       { get; set; }
    public Guid     ClientId { get; set; }
    public Guid     UserId   { get; set; }
    public DateTime UseDate  { get; set; }
}
