namespace ProFit.OfficeSystem.PatientBase.Data
{
	/// <summary>
	/// Keys of the local SQL Server instances in LocalSqlServersMetadata: the oldest instance
	/// (data folder "Data"), the 2014 instance and the 2019 instance.
	/// </summary>
	public enum LocalSqlServerInstanceIds
	{
		V2k5 = 8,
		V85 = 14,
		VNext = 19
	}
}
