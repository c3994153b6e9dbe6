namespace ProFit.OfficeSystem.Interface
{
	/// <summary>
	/// Format of an audiogram's public data; the values are the data format codes stored with the
	/// audiogram (200 is the HIMSA audiogram format 200 that the parser reads).
	/// </summary>
	public enum OfficeSystemAudiogramFormat
	{
		Unknown				= -1,
		Undefined			= 0,
		Format100			= 100,
		Format200			= 200,
		HIMSA_FORMAT_200	= 200,
		FormatNucleus		= 500,
	}
}
