/*
 * Groups a patient's phone number, trial period, office-system and launch-module identifiers, and
 * name and birthdate into one object, as plain settable properties with no JSON attributes or
 * validation.
 */
using System;

namespace ProFit.RemoteProgramming.Data
{
    public class CloudInviteTokenGenerationMetadata
    {
        public string CountryCode { get; set; }

        public string PhoneNumber { get; set; }

        public CloudPatientTrialPeriod TrialPeriod { get; set; }
        
        public string OfficeSystemIdentifier { get; set; }

        public string LaunchModuleIdentifier { get; set; }

        public string PatientIdentifier { get; set; }

        public string NoahEsPatientIdentifier { get; set; }

        public string PatientFirstName { get; set; }

        public string PatientLastName { get; set; }

        public DateTime PatientBirthdate { get; set; }

    }
}
