namespace ProFit.OfficeSystem
{
	/// <summary>
	/// Kind of change reported for an audiogram or action of the office system.
	/// </summary>
	public enum ActionChangedType
	{
		Unknown = 0,
		Add,
		Remove,
		Update,

		// The same changes under the names the Noah 4 audiogram gives (a new audiogram in place of
		// the old, an edited or transmitted one) and the fitting view's prompt tests.
		New = Add,
		Incremental = Update,
		ActionAdded = Add,
		ActionRemoved = Remove,
		ActionUpdated = Update,
	}
}
