/*
 * Represents a client whose fitting sessions are loaded lazily through the derived class's
 * GetSessions. The loaded sessions stay cached until ResetSessionCache, Initialize or Fetch drops
 * them. Assigning Audiogram raises ClientAudiogramChanged, and any exception a handler throws is
 * passed to the logger and swallowed, so the assignment still completes. UpdateDummy fills the
 * name, birth data and gender from an offline patient and marks the client as a dummy.
 */
using System;
using System.Collections.Generic;

using ProFit.Framework.Components;
using Shared.Framework.Components;

using ProFit.OfficeSystem.Interface;

namespace ProFit.OfficeSystem
{
    public abstract class OfficeSystemClient : OfficeSystemBaseItem, IOfficeSystemClient, IOfficeSystemBaseItem
    {
        private List<IOfficeSystemFittingSession>   _fittingSessions    = null;
        private IOfficeSystemAudiogram		        _audiogram          = null;
        private bool                                _isDummy            = false;
        private WeakMulticastDelegate<EventHandler> _ClientAudiogramChanged;

        [WeakEvent("_ClientAudiogramChanged")]
        public event EventHandler ClientAudiogramChanged
        {
            add
            {
                WeakMulticastDelegate<EventHandler>.Add( ref _ClientAudiogramChanged, value );
            }

            remove
            {
                WeakMulticastDelegate<EventHandler>.Remove( ref _ClientAudiogramChanged, value );
            }
        }

        /// <summary>
        /// Called from FittingSessions only while the cache is empty; a null result leaves the
        /// cache empty, so the next read calls it again.
        /// </summary>
        protected abstract List<IOfficeSystemFittingSession> GetSessions();

        protected override void Initialize()
        {
            base.Initialize();

            ResetSessionCache();
        }

        public void ResetSessionCache()
        {
            _fittingSessions = null;
        }

        public string IdString { get; protected set; } = string.Empty;
        public string FirstName { get; protected set; } = string.Empty;
        public string LastName { get; protected set; } = string.Empty;
        public DateTime BirthDate { get; set; } = DateTime.MinValue;

        public bool IsValid { get; protected set; }

        public bool IsBirthDateEstimated { get; set; }

        public OfficeSystemClientGender Gender { get; protected set; }

        public string Email { get; protected set; } = string.Empty;

        public IEnumerable<IOfficeSystemFittingSession> FittingSessions
        {
            get
            {
                return _fittingSessions ?? (_fittingSessions = GetSessions());
            }
        }

        public IOfficeSystemAudiogram Audiogram
        {
            get
            {
                return _audiogram;
            }

            protected set
            {
                _audiogram = value;
                OnClientAudiogramChanged();
            }
        }

        public string FullName
        {
            get
            {
                // Trim drops the joining space when one part is empty, so a client with no names
                // gives an empty string.
                return (FirstName + " " + LastName).Trim();
            }
        }

        public bool IsDummy
        {
            get
            {
                // A client counts as a dummy only while IsValid holds and either UpdateDummy
                // marked it or it has no names, no birth date and an unknown gender.
                return IsValid && (_isDummy || (IsUninitialized && BirthDate == DateTime.MinValue && Gender == OfficeSystemClientGender.Unknown));
            }
        }

        public bool IsUninitialized
        {
            get
            {
                return string.IsNullOrEmpty(FirstName) && string.IsNullOrEmpty(LastName);
            }
        }

        public override void Fetch()
        {
            base.Fetch();

            // Dropping the cache makes the next FittingSessions read call GetSessions again.
            _fittingSessions = null;
        }

        public void UpdateDummy(OfficeSystem.OfflinePatient dummyPatient)
        {
            FirstName = dummyPatient.FirstName;
            LastName = dummyPatient.LastName;
            BirthDate = dummyPatient.BirthDate;
            IsBirthDateEstimated = dummyPatient.IsBirthDateEstimated;
            Gender = dummyPatient.Gender;
            // This flag makes IsDummy true as soon as IsValid also holds, whatever values were
            // copied.
            _isDummy = true;
        }

        public override string ToString()
        {
            var finalString = LastName + ", " + FirstName;

            // MinValue means no birth date, so no date suffix is added; with last name "L" and
            // first name "F" the result is "L, F".
            if (BirthDate != DateTime.MinValue)
            {
                finalString += " - " + BirthDate.ToShortDateString();
            }

            return finalString;
        }

        private void OnClientAudiogramChanged()
        {
            try
            {
                if (null != _ClientAudiogramChanged)
                {
                    _ClientAudiogramChanged.Invoke(this, EventArgs.Empty);
                }
            }
            catch (Exception ex)
            {
                // Handler failures are logged and not rethrown, so the Audiogram setter does not
                // fail because of a subscriber.
                BasicLogManager
                    .GetLogger(GetType())
                    .SwallowedExceptionDebug(1, ex.Message, null);
            }
        }
    }
}
