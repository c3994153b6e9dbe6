/*
 * Settable IEncryptionInfo holder whose values DataEncryptionService reads to build its key, IV
 * and salt.
 */
using System;
using ProFit.OfficeSystem.PatientBase.Common;

namespace ProFit.OfficeSystem.PatientBase.Data.Common
{
    public class EncryptionInfo : IEncryptionInfo
    {
        public Guid Id
        {
            get; set;
        }

        public string EncryptionKey
        {
            get;set;
        }
    }
}
