namespace ProFit.OfficeSystem
{
	/// <summary>
	/// Kind of change reported for an audiogram or action of the office system.
	/// </summary>
	public enum ActionChangedType
	{
		Unknown = 0,
		New,
		Incremental,
		Add,
		Remove,
		Update,
		ActionAdded,
		ActionRemoved,
		ActionUpdated,
	}
}
