namespace ProFit.Framework.Undo
{
	/// <summary>
	/// Container used to wrap <see cref="IUndoItem"/> plus associated data passed into the undo manager for tracking. 
	/// </summary>
	public class UndoItemToTrack
	{
		/// <summary>
		/// <see cref="IUndoItem"/> reference.
		/// </summary>
		public readonly IUndoItem UndoItem;
		/// <summary>
		/// Initial data state the item held when handed to the undo manager.
		/// </summary>
		public byte[] InitialState { get; set; }

		/// <summary>
		/// Context aware constructor.
		/// </summary>
		/// <param name="item">reference to an undo item.</param>
		/// <param name="state">intial state</param>
		public UndoItemToTrack(IUndoItem item, byte[] state) 
		{
			// The state may be null; after ClearStacks all initial states are null, and restore
			// then skips the fallback for this item.
			UndoItem = item;
			InitialState = state;
		}
	}
}
