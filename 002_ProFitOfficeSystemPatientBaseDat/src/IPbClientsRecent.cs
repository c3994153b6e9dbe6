/*
 * Links a user to a client, with its own id and a date of use.
 */
using System;

namespace ProFit.OfficeSystem.PatientBase.Data.Import
{
    public interface IPbClientsRecent
    {
        Guid Id { get; set; }

        Guid ClientId { get; set; }

        Guid UserId { get; set; }

        DateTime UseDate { get; set; }
    }
}
