namespace Zenrovio.Shared.Controls.WPF
{
    /// <summary>
    /// The reasons the application shows a cursor other than the normal one; ApplicationCursorManager
    /// maps each to a WPF cursor.
    /// </summary>
    public enum CursorType
    {
        Normal,
        Wait,
        WaitCursor,
        WaitReadOnly,
        WaitDebug,
        Busy,
        BusyCursor,
        ApplicationBusy,
        NetworkBusy,
        LongTask,
        UiBlocking,
        FittingInProgress,
        Default_Adjust
    }
}
