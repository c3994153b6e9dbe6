using System;

namespace ProFit.OfficeSystem.Interfaces
{
	/// <summary>
	/// Cloud systems are disposable, so the owner must dispose the root when finished.
	/// </summary>
	public interface ICloudOfficeSystemRoot : IOfficeSystemRoot, IDisposable
	{
		bool IsIdentifierInUse(string identifier);
		SelectPatientResult SelectPatientUsingIdentifier(string identifier);
		bool IsPatientSelected { get; }
		string LaunchModuleIdentifier { get; }
		string CloudOfficeSystemName { get; }
		ICloudOfficeSystemClient CloudClient { get; }
	}

	/// <summary>
	/// Failed is 0, so an unset result never reads as success; only Succeeded means selected.
	/// </summary>
	public enum SelectPatientResult
	{
		Failed = 0,
		PatientLocked = 1,
		PatientMismatch = 2,
		Succeeded = 3,
		// The finer results the office systems and their callers tell apart.
		NoIdentifier = 4,
		IdentifierAndPatientWasSelected = 5,
		IdentifierButPatientIsLocked = 6,
		IdentifierButCannotSelectPatient = 7,
		Activated = 8,
		NotFound = 9,
		AlreadySelected = 10,
		PatientNotFound = 11,
		MultiplePatientsFound = 12,
		NoPatientsFound = 13,
	}
}
