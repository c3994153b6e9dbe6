/*
 * Id and names of whoever last changed a client or action.
 */
using System;

namespace ProFit.OfficeSystem.PatientBase.Data.Common
{
    public interface ILastModifiedBy
    {

        Guid Id { get; set; }

        string FirstName { get; set; }

        string LastName { get; set; }

    }
}
