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
		// The office systems' and their callers' names of the same results: selected (131 and 092 give it, 078
		// tests it), locked, the wrong patient current and not switchable, no patient with the identifier
		// (131's NoIdentifier, 092's NotFound, 078's and 042's not-found), several patients and none chosen.
		IdentifierAndPatientWasSelected = Succeeded,
		Activated = Succeeded,
		AlreadySelected = Succeeded,
		IdentifierButPatientIsLocked = PatientLocked,
		IdentifierButCannotSelectPatient = PatientMismatch,
		NoIdentifier = 4,
		NotFound = NoIdentifier,
		PatientNotFound = NoIdentifier,
		NoPatientsFound = NoIdentifier,
		MultiplePatientsFound = 5,
	}
}
