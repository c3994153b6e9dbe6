/*
 * Mutable patient birthdate and gender that raise Changed whenever a value actually changes. Each
 * property is backed by a nullable field. Reading it before it has been set throws
 * InvalidOperationException, so an Uninitialized instance must have both properties assigned
 * before it is read or converted with ToPatientData.
 */
using PRINOZO.TeldeLia.Definition.ProductStructures;
using System;

namespace PRINOZO.VirtualFitting.ComponentFramework.Data
{
    public class NotifyingPatientData : INotifyingPatientData
    {
        /// <summary>
        /// Each access builds a new instance, so callers never share one uninitialized object.
        /// </summary>
        public static NotifyingPatientData Uninitialized => new NotifyingPatientData();
        private NotifyingPatientData()
        {
        }

        /// <summary>
        /// Assignments go through the setters, but no handler can be attached yet during
        /// construction, so no event is observed.
        /// </summary>
        public NotifyingPatientData(DateTime birthdate, Gender gender)
        {
            Birthdate = birthdate;
            Gender = gender;
        }

        public NotifyingPatientData(IPatientData patientData)
            : this(patientData.Birthdate, patientData.Gender)
        {
        }

        public DateTime Birthdate
        {
            get
            {
                if (!_birthdate.HasValue)
                {
                    throw new InvalidOperationException("Birthdate has not been initialized");
                }
                return _birthdate.Value;
            }

            set
            {
                // The first assignment always stores the value and fires Changed, even if it
                // equals default(DateTime). Later assignments fire only when the value differs.
                if (!_birthdate.HasValue || _birthdate != value)
                {
                    _birthdate = value;
                    Changed?.Invoke(this, EventArgs.Empty);
                }
            }
        }

        public Gender Gender
        {
            get
            {
                if (!_gender.HasValue)
                {
                    throw new InvalidOperationException("Gender has not been initialized");
                }
                return _gender.Value;
            }

            set
            {
                if (!_gender.HasValue || value != _gender.Value)
                {
                    _gender = value;
                    Changed?.Invoke(this, EventArgs.Empty);
                }
            }
        }

        public event EventHandler<EventArgs> Changed;

        /// <summary>
        /// Throws if either property is still unset, because it reads through the guarded getters.
        /// </summary>
        public IPatientData ToPatientData()
        {
            return new PatientData(Birthdate, Gender);
        }

        private DateTime? _birthdate = null;
        private Gender? _gender = null;
    }
}
