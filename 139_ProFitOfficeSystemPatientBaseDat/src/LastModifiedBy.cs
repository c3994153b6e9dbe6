/*
 * Settable ILastModifiedBy implementation holding the Id and names of a record's last editor.
 */
using System;

namespace ProFit.OfficeSystem.PatientBase.Data.Common
{
    public class LastModifiedBy : ILastModifiedBy
    {
        public Guid Id
        {
            get; set;
        }

        public string FirstName
        {
            get; set;
        }

        public string LastName
        {
            get; set;
        }

    }
}
