/*
 * Declares an office-system patient: identity fields, all read-only except the birth date and its
 * estimated flag, the fitting sessions and audiogram with an audiogram-changed event, and calls to
 * reset the session cache or refresh a dummy patient from an offline one.
 */
using System;
using System.Collections.Generic;

namespace ProFit.OfficeSystem
{
	/// <summary>
	/// The client (patient) of the office system, with its sessions and audiogram.
	/// </summary>
	public interface IOfficeSystemClient : IOfficeSystemBaseItem
	{
		event EventHandler ClientAudiogramChanged;

		string IdString { get; }
		string FirstName { get; }
		string LastName { get; }
		string FullName { get; }
		DateTime BirthDate { get; set; }
		bool IsBirthDateEstimated { get; set; }
		OfficeSystemClientGender Gender { get; }
		string Email { get; }
		bool IsValid { get; }
		bool IsDummy { get; }
		bool IsUninitialized { get; }
		IEnumerable<IOfficeSystemFittingSession> FittingSessions { get; }
		IOfficeSystemAudiogram Audiogram { get; }

		void ResetSessionCache();
		void UpdateDummy(OfficeSystem.OfflinePatient dummyPatient);
	}
}
