/*
 * Holds a patient's birthdate and gender and gives them value equality, so two instances with the
 * same pair compare equal through Equals, == and hash-based lookups.
 */
using System;
using PRINOZO.TeldeLia.Definition.ProductStructures;

namespace PRINOZO.VirtualFitting.ComponentFramework.Data
{
    public class PatientData : IPatientData, IEquatable<PatientData>
    {
        /// <summary>
        /// Each read builds a new instance, yet any two defaults still compare equal because
        /// equality goes by value.
        /// </summary>
        public static IPatientData DefaultPatientData => new PatientData(new DateTime(1935, 01, 08), Gender.Female);

        public PatientData(DateTime birthdate, Gender gender)
        {
            Birthdate = birthdate;
            Gender = gender;
        }

        #region Implementation of IPatientData

        public DateTime Birthdate { get; }

        public Gender Gender { get; }

        #endregion

        public bool Equals(PatientData other)
        {
            if (ReferenceEquals(other, null))
                return false;

            return Birthdate.Equals(other.Birthdate) && Gender == other.Gender;
        }

        public override bool Equals(object obj)
        {
            if (ReferenceEquals(obj, null))
                return false;
            if (ReferenceEquals(this, obj))
                return true;
            // The exact type check means an instance of a derived type never equals a plain
            // PatientData here.
            if (obj.GetType() != GetType())
                return false;
            return Equals((PatientData)obj);
        }

        public override int GetHashCode()
        {
            // Multiplying by 397 mixes the birthdate hash before the XOR with the gender value, so
            // equal objects always give equal hashes.
            return (Birthdate.GetHashCode()*397) ^ (int)Gender;
        }

        public static bool operator ==(PatientData left, PatientData right)
        {
            // The static object.Equals handles a null on either side before it reaches the
            // override.
            return Equals(left, right);
        }

        public static bool operator !=(PatientData left, PatientData right)
        {
            return !Equals(left, right);
        }
    }
}
