/*
 * Holds one enrolled patient record as the cloud service exchanges it in JSON. Json.NET binds each
 * property to the camelCase key in its JsonProperty attribute, not to the property's own name. The
 * type does no conversion or checking, so the connection time stays a raw long, and the birthdate,
 * trial start, trial length and phone fields stay strings.
 */
using System;
using Newtonsoft.Json;

namespace ProFit.RemoteProgramming.Data
{
    [Serializable]
    public class CloudEnrolledPatientInfo
    {
        [JsonProperty("timeOfConnection")]
        public long ConnectionTimeMilliseconds { get; set; }

        [JsonProperty("audId")]
        public string AudiologistId { get; set; }

        [JsonProperty("osName")]
        public string OfficeSystemName { get; set; }

        [JsonProperty("moduleId")]
        public int ModuleId { get; set; }

        [JsonProperty("mobileUserId")]
        public string MobileUserId { get; set; }

        [JsonProperty("patientFirstName")]
        public string PatientFirstName { get; set; }

        [JsonProperty("patientLastName")]
        public string PatientLastName { get; set; }

        [JsonProperty("patientBirthdate")]
        public string PatientBirthdate { get; set; }

        [JsonProperty("patientCountryCode")]
        public string PatientCountryCode { get; set; }

        [JsonProperty("patientPhoneNumber")]
        public string PatientPhoneNumber { get; set; }

        [JsonProperty("isTrialPatient")]
        public bool IsTrialPatient { get; set; }

        [JsonProperty("trialStartDate")]
        public string TrialStartDate { get; set; }

        /// <summary>
        /// The JSON key says days, but the value is kept as a string, so it has to be parsed before
        /// any arithmetic.
        /// </summary>
        [JsonProperty("trialLengthInDays")]
        public string TrialDays { get; set; }
        
    }
}
