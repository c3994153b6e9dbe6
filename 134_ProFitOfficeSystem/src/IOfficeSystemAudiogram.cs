using System;
using System.Xml;

using ProFit.OfficeSystem.Interface;

namespace ProFit.OfficeSystem
{
	/// <summary>
	/// The client's audiogram: its raw data in an office-system format and as XML.
	/// </summary>
	public interface IOfficeSystemAudiogram : IOfficeSystemBaseItem
	{
		event AudiogramChangedEventHandler AudiogramChangedEvent;

		DateTime? ModifiedTimestampUtc { get; }
		OfficeSystemAudiogramFormat DataFormat { get; }
		byte[] Data { get; }
		XmlDocument Xml { get; }

		void SetAudiogram(DateTime? modifiedTimestamp, OfficeSystemAudiogramFormat format, byte[] data, XmlDocument xml);
	}

	public delegate void AudiogramChangedEventHandler(object sender, AudiogramChangedEventArgs e);
}
