/*
 * Holds a memory index in a plain property. The async setter stores it and completes at once, and
 * the mediated setter throws NotSupportedException.
 */
using ProFit.Application.FittingViews;

namespace ProFit.Application.Main;

using System;
using System.Threading.Tasks;

public class DummyCurrentMemoryIndexProvider : ICurrentMemoryIndexProvider
{
    public int CurrentMemoryIndex { get; set; }

    public Task SetCurrentMemoryIndexAsync(int memoryIndex)
    {
        CurrentMemoryIndex = memoryIndex;
        return Task.CompletedTask;
    }

    public Task SetCurrentMemoryIndexWithMediationAsync(int memoryIndex)
    {
        throw new NotSupportedException();
    }

    public event EventHandler CurrentMemoryIndexChanged;

    public bool IsForReports { get; set; }
}
