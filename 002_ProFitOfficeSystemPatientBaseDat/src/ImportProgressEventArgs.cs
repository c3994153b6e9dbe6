using System;

namespace ProFit.OfficeSystem.PatientBase.Data.Import;

/// <summary>
/// Represents progress import event arguments.
/// </summary>
public class ImportProgressEventArgs : EventArgs
{
    /// <summary>
    /// Initializes a new instance of the ImportProgressEventArgs class.
    /// </summary>
    /// <param name="importEvent">The ImportEvent type.</param>
    public ImportProgressEventArgs(ImportEvent importEvent)
    {
        // -1 in both counts marks an event with no item progress, such as OptimizingDatabase.
        ImportEvent = importEvent;
        TotalItems  = -1;
        ItemCount   = -1;
    }

    /// <summary>
    /// Initializes a new instance of the ImportProgressEventArgs class.
    /// </summary>
    /// <param name="importEvent">The ImportEvent type.</param>
    /// <param name="totalItems">The total number of items.</param>
    /// <param name="itemCount">The number of items.</param>
    public ImportProgressEventArgs(ImportEvent importEvent, int totalItems, int itemCount)
    {
        ImportEvent = importEvent;
        // TotalItems is the full client count and ItemCount the 1-based position of the current
        // client.
        TotalItems  = totalItems;
        ItemCount   = itemCount;
    }

    /// <summary>
    /// Gets or sets the ImportEvent type.
    /// </summary>
    public ImportEvent ImportEvent { get; set; }

    /// <summary>
    /// Gets or sets the TotalItems property value.
    /// </summary>
    public int TotalItems { get; set; }

    /// <summary>
    /// Gets or sets the ItemCount property value.
    /// </summary>
    public int ItemCount { get; set; }
}
