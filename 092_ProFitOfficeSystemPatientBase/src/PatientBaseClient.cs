/*
 * Fills the shared office-system client from the current PatientBase patient: names, id, birth
 * date, gender, creation date and audiogram, then sessions through the base Fetch. The singleton
 * is created lazily and runs Initialize once on creation. Each Fetch also starts from Initialize,
 * and on any failure it calls Initialize again before rethrowing.
 */
namespace ProFit.OfficeSystem.PatientBase
{
	using System;

	using ProFit.OfficeSystem.PatientBase.Common;
	using ProFit.OfficeSystem.PatientBase.Data.Common;


	public class PatientBaseClient : OfficeSystemClient
	{
		#region Singleton Handling

		private static PatientBaseClient _instance;

		/// <summary>
		/// Singleton handling of the class.
		/// </summary>
		private PatientBaseClient()
		{
			
		}

		/// <summary>
		/// Get an instance of the PatientBase Client
		/// </summary>
		public static PatientBaseClient Instance
		{
			get
			{
				if (_instance == null)
				{
					_instance = new PatientBaseClient();
					// Initialize runs only when the singleton is first built; later callers get
					// the same object without re-initializing it.
					_instance.Initialize();
				}
				return _instance;
			}
		}
		#endregion

		/// <summary>
		/// Fetchs the Client information from the Client reader connection.
		/// </summary>
		public override void Fetch()
		{
			Initialize();
			// The audiogram singleton is attached before anything in the try block can throw.
			CreateNewClient();

			try
			{
				// Get the Patient
				IPatient currentPatient = PatientBaseRoot.Instance.PatientBaseOfficeSystem.CurrentPatient;
				if (currentPatient == null)
				{
					throw new ArgumentNullException("CurrentPatient");
				}
				// The connected API may hand back a wrapper holding no patient, so the null check
				// above passes. IsValid records this, and the fields below then take the wrapper's
				// defaults.
				IsValid = currentPatient.IsSet();

				LastName = currentPatient.LastName;
				FirstName = currentPatient.FirstName;
				// The invariant culture keeps the id string the same on every machine.
				IdString = System.Convert.ToString(currentPatient.Id, System.Globalization.CultureInfo.InvariantCulture);
				var birthDate = System.Convert.ToDateTime(currentPatient.BirthDate);
				OfficeSystemLibrary.CorrectBirthDate(ref birthDate);
				BirthDate = birthDate;

				// Any code other than the PatientBase Male and Female values, including the 0 an
				// unset patient yields, maps to Unknown.
				switch ((ProFit.OfficeSystem.PatientBase.Data.Common.Gender)currentPatient.Gender)
				{
					case ProFit.OfficeSystem.PatientBase.Data.Common.Gender.Male:
						Gender = OfficeSystemClientGender.Male;
						break;
					case ProFit.OfficeSystem.PatientBase.Data.Common.Gender.Female:
						Gender = OfficeSystemClientGender.Female;
						break;
					default:
						Gender = OfficeSystemClientGender.Unknown;
						break;
				}

				// Fetch the site record for the data
				PatientBaseAudiogram.Reset();
				// Reset drops the old singleton, so this builds a new one that fetches the latest
				// audiogram for this patient. Its constructor swallows fetch failures and leaves
				// NeedsFetch set.
				Audiogram = PatientBaseAudiogram.Instance;

				CreateDateUtc = currentPatient.CreateDate;

				//Fetch sessions from PatientBase
				base.Fetch();
			}
			catch (Exception)
			{
				// Mark the data invalid
				Initialize();
				// A bare throw keeps the original stack trace for the caller.
				throw;
			}
		}

		protected override System.Collections.Generic.List<IOfficeSystemFittingSession> GetSessions()
		{
			return OfficeSystemLibrary.Instance.BuildSessionsCollection();
		}

		private void CreateNewClient()
		{
			Audiogram = PatientBaseAudiogram.Instance;
		}
		
	}
}
