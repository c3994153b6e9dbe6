using System;

using ProFit.OfficeSystem.Interface;

namespace ProFit.OfficeSystem
{
	/// <summary>
	/// Supplies an audiogram handed over by the office system while no client is selected.
	/// </summary>
	public interface IOfficeSystemClientlessAudiogramProvider
	{
		event EventHandler ClientlessAudiogramChanged;

		IOfficeSystemAudiogram ClientlessAudiogram { get; }
		byte[] LastUpdatedClientlessAudiogramRawNOAHData { get; }

		void UpdateClientlessAudiogramViaNOAHCompliantData(OfficeSystemAudiogramFormat format, byte[] data);
	}
}
