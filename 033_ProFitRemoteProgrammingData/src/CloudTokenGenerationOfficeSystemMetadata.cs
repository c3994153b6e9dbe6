/*
 * Holds office-system and launch-module identifiers with a patient's identifier, name and
 * birthdate. These are the same-named fields as the invite-token metadata, without the phone or
 * trial data.
 */
using System;

namespace ProFit.RemoteProgramming.Data
{
    [Serializable]
    public class CloudTokenGenerationOfficeSystemMetadata
    {
        public string OfficeSystemIdentifier { get; set; }

        public string LaunchModuleIdentifier { get; set; }

        public string PatientIdentifier { get; set; }

        public string PatientFirstName { get; set; }

        public string PatientLastName { get; set; }

        public DateTime PatientBirthdate { get; set; }
        
    }
}
