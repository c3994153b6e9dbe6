namespace ProFit.DataTracking
{
    /// <summary>
    /// What woke the data tracking queue's processor: the index of the signalled handle, in the
    /// order the processor waits on them (an item queued, then the cancellation).
    /// </summary>
    public enum CancellationType
    {
        ItemQueued = 0,
        ExitThread = 1
    }
}
