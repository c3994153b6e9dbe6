/*
 * A user record read for import, adding a password to the shared user fields, along with who last
 * modified it and when.
 */
using System;
using ProFit.OfficeSystem.PatientBase.Common;

namespace ProFit.OfficeSystem.PatientBase.Data.Import
{
    public interface IPbUser: IPbDataItem, IPatientBaseUser
    {
        string Password { get; set; }

        Guid LastModifiedBy { get; set; }

        DateTime LastModifiedDate { get; set; }
    }
}
