using System;

namespace ProFit.OfficeSystem.PatientBase.Data.Common
{
    /// <summary>
    /// Id must be a GUID; DataEncryptionService takes its salt from Id and parses EncryptionKey in
    /// the size-prefixed base-64 form.
    /// </summary>
    public interface IEncryptionInfo
    {

        /// <summary>
        /// The id of this encryption.  This is set to the companyId.
        /// </summary> 
        Guid Id { get; set; }

        /// <summary>
        /// It's the encryption key for the company.
        /// </summary>
        string EncryptionKey { get; set; }
    }
}
