/*
 * Holds a patient's full name, birth date and gender for serialisation with Newtonsoft.Json. The
 * JSON constructor restores saved values, while the age-group constructor derives an estimated
 * birth date. First and last names are split from FullName on each read and are never written to
 * JSON.
 */
using System;
using PRINOZO.VirtualFitting.ComponentFramework.Data;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace ProFit.OfficeSystem.OfficeSystem
{
    public class OfflinePatient
    {
        [JsonConstructor]
        public OfflinePatient(string fullName, DateTime? birthDate, OfficeSystemClientGender gender)
        {
            FullName = fullName;
            Gender = gender;
            // A null birth date becomes DateTime.MinValue.
            BirthDate = birthDate ?? DateTime.MinValue;
        }

        public OfflinePatient(string fullName, PatientAgeGroup ageGroup, OfficeSystemClientGender gender)
        {
            FullName = fullName;
            Gender = gender;
            // Any age group not listed, including adults, is placed 70 years back; for example,
            // Teen gives today's date 13 years earlier.
            var yearsAgo = ageGroup switch
            {
                PatientAgeGroup.Infant => 0,
                PatientAgeGroup.Child => 5,
                PatientAgeGroup.Teen => 13,
                _ => 70
            };

            var now = DateTime.Now;
            
            //Birthday is estimated by the # of years of age plus todays day and month.
            this.BirthDate = now.Date.AddYears(-yearsAgo);
            IsBirthDateEstimated = true;
        }

        public string FullName { get; private set; }

        [JsonIgnore]
        public string FirstName => SplitFullName().FirstName;

        [JsonIgnore]
        public string LastName => SplitFullName().LastName;

        public DateTime BirthDate { get; private set; }

        /// <summary>
        /// Set only by the age-group constructor and ignored by JSON, so a deserialised patient
        /// always reads false.
        /// </summary>
        [JsonIgnore]
        public bool IsBirthDateEstimated { get; }

        [JsonConverter(typeof(StringEnumConverter))]
        public OfficeSystemClientGender Gender { get; private set; }

        (string FirstName, string LastName) SplitFullName()
        {
            var firstName = string.Empty;
            var lastName = string.Empty;

            // Separate Name and Last Name at first space, last name may be empty.
            int index = FullName.IndexOf(' ');
            if (index == -1)
            {
                firstName = FullName;
            }
            else
            {
                firstName = FullName[..index];
                lastName = FullName[(index + 1)..];
            }

            return (firstName, lastName);
        }
    }
}
