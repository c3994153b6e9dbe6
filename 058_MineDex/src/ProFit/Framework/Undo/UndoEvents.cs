namespace ProFit.Framework.Undo
{
    /// <summary>
    /// The delegate method required for all UndoTransationBegin/UndoTransactionEnd events
    /// </summary>
    /// <param name="sender">The sender.</param>
    /// <param name="e">The <see cref="UndoTransactionEventArgs" /> instance containing the event data.</param>
    public delegate void UndoTransationEventHandler(object sender, UndoTransactionEventArgs e);
}
