/*
 * Exposes a PatientBase patient through IPatient and the remote-programming client interface. A
 * missing patient yields default values instead of an exception.
 */
namespace ProFit.OfficeSystem.PatientBase
{
	using System;

	using ProFit.OfficeSystem.PatientBase.Common;
	using ProFit.OfficeSystem.Interfaces;

	public class PatientBasePatientWrapper : IPatient, ICloudOfficeSystemClient
	{
		private IPatientBasePatient _patient;

		public PatientBasePatientWrapper(IPatientBasePatient patient)
		{
			_patient = patient;
		}
	
		public bool IsSet()
		{
			return _patient != null;
		}

		public Guid Id
		{
			get
			{
				// With no patient, Id is the empty Guid, BirthDate and CreateDate are the current
				// local time, the names are null and Gender is 0.
				return _patient?.ID ?? new Guid();
			}
		}

		public DateTime BirthDate
		{
			get
			{
				return _patient?.BirthDate ?? DateTime.Now;
			}
		}

		public DateTime CreateDate
		{
			get
			{
				return _patient?.CreateDate ?? DateTime.Now;
			}
		}

		public string FirstName
		{
			get
			{
				return _patient?.FirstName;
			}
		}

		public Int16 Gender
		{
			get
			{
				return _patient?.Gender ?? 0;
			}
		}

		public string LastName
		{
			get
			{
				return _patient?.LastName;
			}
		}

		public ISessions Sessions
		{
			get
			{
				// Always a new wrapper, even with no patient, so callers check its IsSet rather
				// than null.
				return new PatientBaseSessionsWrapper(_patient?.Sessions);
			}
		}
		#region ICloudOfficeSystemClient

		public bool HasRemoteProgrammingIdentifier() { return IsSet(); }
		public string GetRemoteProgrammingIdentifier()
		{
			// This returns null when no patient is set, matching
			// HasRemoteProgrammingIdentifier, which then reports false.
			return _patient?.ID.ToString();
		}
		/// <summary>
		/// Stores nothing; the identifier is always derived from the patient's ID.
		/// </summary>
		public void SetRemoteProgrammingIdentifier(string identifier) { }
		#endregion
	}
}
