/*
 * Read-only view of one setup record that links a patient and a module to raw bytes and a creation
 * time.
 */
using System;

namespace ProFit.OfficeSystem.Noah4
{
    public interface IPatientSetup
    {
        int ID
        {
            get;

        }
        DateTime CreateDate
        {
            get;

        }
        int PatientId
        {
            get;

        }
        int ModuleId
        {
            get;

        }
        /// <summary>
        /// The interface sets no format or length for these bytes.
        /// </summary>
        byte[] Setup
        {
            get;

        }
    }

}
