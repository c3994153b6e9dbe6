/*
 * Builds patient objects from client responses and keeps name and birth date observable for
 * bindings. CreatePatient asks the API for a client's children, and the preview API builds each
 * child through CreatePatient again, so a client's descendants are loaded when the patient is
 * created. GetPatientDetails later re-reads the full record through the API and copies name and
 * birth date back onto this patient, raising change notifications.
 */
using ProFit.Framework.Components;
using ProFit.OfficeSystem.PatientBase.Common;
using ProFit.OfficeSystem.PatientBase.Data.Common;
using Zenrovio.Shared.Framework.MVVM;
using System;
using System.Collections.Generic;
using System.Linq;

namespace ProFit.OfficeSystem.PatientBase
{
    public class PatientBasePatient : BaseNotifyPropertyChanged, IPatientBasePatient
    {
        private readonly IPatientBaseAPI _patientBaseApi;
        private DateTime _birthDate;
        private string _firstName;
        private string _lastName;
        private bool _isSelected;

        private PatientBasePatient(IPatientBaseAPI patientBaseApi)
        {
            _patientBaseApi = patientBaseApi;
        }

        public static IPatientBasePatient CreatePatient(IPatientBaseAPI patientBaseApi,
            IClient clientResponse)
        {
            // Children are fetched eagerly, and only when the response says the client has any.
            var children = clientResponse.HasChildren
                ? patientBaseApi.GetClientChildren(clientResponse.Id).ToArray()
                : Array.Empty<IPatientBasePatient>();

            return new PatientBasePatient(patientBaseApi)
            {
                LastName = clientResponse.LastName,
                FirstName = clientResponse.FirstName,
                BirthDate = clientResponse.BirthDate,
                ID = clientResponse.Id,
                ParentId = clientResponse.ParentId,
                Children = children,
                HasChildren = children.Length > 0,
                IsLocal = clientResponse.IsLocal,
                ImportedFromPh = clientResponse.ImportedFromPh,
                SessionCount = clientResponse.SessionCount,
                Gender = (short)clientResponse.Gender
            };
        }

        /// <summary>
        /// Returns the full details and refreshes the three observable properties from them.
        /// </summary>
        public IPatientBasePatientDataContainer GetPatientDetails()
        {
            var details = _patientBaseApi.GetPatientData(this);
            
            FirstName = details.FirstName;
            LastName = details.LastName;
            // The details carry a nullable birth date, but this property is not nullable, so a
            // missing date becomes DateTime.MinValue.
            BirthDate = details.BirthDate ?? DateTime.MinValue;

            return details;
        }

        public DateTime BirthDate
        {
            get => _birthDate;
            private set => SetProperty(ref _birthDate, value);
        }

        public DateTime CreateDate { get; private set; }

        public string FirstName
        {
            get => _firstName;
            private set => SetProperty(ref _firstName, value);
        }

        public short Gender { get; private set; }

        public Guid ID { get; private set; }

        public string LastName
        {
            get => _lastName;
            private set => SetProperty(ref _lastName, value);
        }

        /// <summary>
        /// Every read calls the API again; nothing is cached.
        /// </summary>
        public IList<IPatientBaseSession> Sessions => _patientBaseApi.GetSessions(ID);

        public int SessionCount { get; private set; }
        public Guid ParentId { get; private set; }

        public bool HasChildren { get; private set; }
        /// <summary>
        /// A parent ID of Guid.Empty means the patient has no parent.
        /// </summary>
        public bool HasParent => !ParentId.Equals(Guid.Empty);

        public bool IsSelected
        {
            get => _isSelected;
            set => SetProperty(ref _isSelected, value);
        }

        public IReadOnlyList<IPatientBasePatient> Children { get; private set; }

        public bool IsLocal { get; private set; }

        public bool ImportedFromPh { get; private set; }
    }
}
