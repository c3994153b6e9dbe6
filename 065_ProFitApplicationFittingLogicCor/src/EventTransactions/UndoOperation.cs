namespace ProFit.Application.FittingLogicCore.EventTransactions
{
    /// <summary>
    /// The numeric values 0, 1 and 2 are fixed by the declared int base and member order.
    /// Reordering the members changes any stored value.
    /// </summary>
    public enum UndoOperation : int
    {
        /// <summary>
        /// Normal undo operation.
        /// </summary>
        End = 0,

        /// <summary>
        /// If someone aborts this long running task, we will push this event onto the stack fo noting.
        /// </summary>
        Abort,        

        /// <summary>
        /// If a someone records data at some point in the long running task, but decides to roll it back, we will push this event onto the stack for noting.
        /// </summary>
        Rollback,

        // 052: members the MVC controllers and models name
        DiscardChange = Rollback,

        // 042 Commands/Directors, 096 Memories: a refused copy or move and a cancelled real-ear wizard roll back
        Cancel = Rollback,
    }
}
