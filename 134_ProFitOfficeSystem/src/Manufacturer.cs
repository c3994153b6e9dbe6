namespace ProFit.OfficeSystem
{
	/// <summary>
	/// The maker a fitting module belongs to.
	/// </summary>
	public enum Manufacturer
	{
		Unknown = 0,
		Zenrovio,
		TaldaVan,
		Telriria,
		Audio_Sync,
		Brarilio,
		Dravenia,
		GallaVik,
		KIND,
		Mivenix,
		Norsato,
		PrinovanGroup,
		SyleVo,
		Torrefen,
	}
}
