/*
 * Turns a birthdate into an age in months against the current clock, and maps that age to
 * Pediatric or Adult.
 */
using System;

namespace PRINOZO.VirtualFitting.ComponentFramework.Data
{
    public static class PatientTypeHelper
    {
        public static PatientType GetPatientType(this int ageInMonths)
        {
            var patientType = PatientType.Adult;
            // Integer division truncates, so 239 months gives 19 years and Pediatric, while 240
            // gives Adult.
            if ((ageInMonths/12) < 20)
                patientType = PatientType.Pediatric;
            return patientType;
        }

        public static int GetDslioAgeInMonths(this DateTime birthdate)
        {
            return (int)Math.Max(1, Math.Round(12 * (DateTime.Now - birthdate).TotalDays / 365.25, 0, MidpointRounding.AwayFromZero));
        }
    }
}
