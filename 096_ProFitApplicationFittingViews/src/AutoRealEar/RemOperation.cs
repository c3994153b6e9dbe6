/*
 * Base state machine for a real-ear tool operation. Start moves the operation from Ready to
 * Executing and runs the subclass's OnStart on a background task; an exception there becomes a
 * Critical error. Stop moves it to Stopping and runs OnStop, but only for stoppable operations.
 * Subclasses report through SetStatus, SetComplete, SetStopped and SetError. All state and status
 * changes go through one lock, and any state at or beyond Error is final until Reset.
 */
using System;
using System.Threading.Tasks;
using ProFit.RemoteProgramming;
using ProFit.RemoteProgramming.Data;

namespace ProFit.Application.FittingViews.AutoRealEar;
// ReSharper disable InconsistentlySynchronizedField
public abstract class RemOperation : IRemOperation, IDisposable
{
    /// <summary>
    /// Serializes changes to State, Status and Error and the raising of their events.
    /// </summary>
    private readonly object _lockStatus = new object();

    protected RemOperation()
    {
        State = RemOperationState.Ready;
    }

    public string Status { get; private set; }

    public event RemOperationEventHandler StatusUpdated;

    public RemOperationState State { get; private set; }

    public RemToolError Error { get; private set; }

    public string AssetPath { get; protected set; }

    public event RemOperationEventHandler StateUpdated;

    public abstract RemOperationType Operation { get; }

    public virtual bool CanStop => false;

    public void Reset()
    {
        // Refuses a reset while the operation is executing or stopping; Ready and final states may
        // be reset.
        if (State > RemOperationState.Ready && State <= RemOperationState.Stopping)
        {
            throw new Exception("Operation cannot be reset until completed.");
        }

        OnReset();
        UpdateState(RemOperationState.Ready);
        // Clears the status only after returning to Ready, because UpdateStatus ignores calls made
        // while in Error or a later state.
        UpdateStatus(null);
    }

    public void Start()
    {
        if (State != RemOperationState.Ready)
        {
            throw new Exception("Operation has already started/completed and must be reset before being re-started.");
        }

        // State is set before the task starts, so a second Start call throws instead of starting
        // the work twice.
        UpdateState(RemOperationState.Executing);
        // The task is discarded; failures reach callers only through SetError and StateUpdated.
        _ = Task.Factory.StartNew(() =>
        {
            try
            {
                OnStart();
            }
            catch (Exception e)
            {
                AutoRealEarHelper.LogMessage("RemOperation.Start: Unexpected exception: " + e);
                SetError(new RemToolError(RemToolErrorType.Critical, e));
            }
        });
    }

    public void Stop()
    {
        // Does nothing unless the subclass allows stopping and the operation is executing.
        if (CanStop && State == RemOperationState.Executing)
        {
            UpdateState(RemOperationState.Stopping);
            _ = Task.Factory.StartNew(() =>
            {
                try
                {
                    OnStop();
                }
                catch (Exception e)
                {
                    AutoRealEarHelper.LogMessage("RemOperation.Stop: Unexpected exception: " + e);
                    SetError(new RemToolError(RemToolErrorType.Critical, e));
                }
            });
        }
    }

    protected abstract void OnStart();

    protected virtual void OnReset()
    {
    }

    protected virtual void OnStop()
    {
        // If a subclass sets CanStop without overriding this, the exception is caught in Stop and
        // turns into a Critical error.
        throw new NotSupportedException();
    }

    private void UpdateStatus(string newStatus)
    {
        lock (_lockStatus)
        {
            // Once a final state is reached, the status stays frozen.
            if (State >= RemOperationState.Error)
            {
                return;
            }

            if (Status != newStatus)
            {
                Status = newStatus;
                AutoRealEarHelper.LogMessage("RemOperation.UpdateStatus: " + Operation + " operation status updated: " + newStatus);
                // The event is raised while holding the lock, on whichever thread set the status,
                // often the background task.
                StatusUpdated?.Invoke(this);
            }
        }
    }

    private void UpdateState(RemOperationState newState, RemToolError error = null)
    {
        lock (_lockStatus)
        {
            //Allow updating back to ready even if in terminal state
            if (newState != RemOperationState.Ready)
            {
                if (State >= RemOperationState.Error)
                {
                    // For example, SetComplete after SetError is silently ignored.
                    return; //only allow going to a terminal state once 
                }
            }

            // The error argument must be present exactly when the new state is Error.
            if (newState == RemOperationState.Error && error == null)
            {
                throw new ArgumentNullException(nameof(error), @"Error must be specified when changing to error state.");
            }

            if (newState != RemOperationState.Error && error != null)
            {
                throw new ArgumentNullException(nameof(error), @"Error must be null when changing to non-error state.");
            }

            if (State != newState)
            {
                State = newState;
                // Moving to any non-error state, including Ready after Reset, clears the stored
                // error.
                Error = newState == RemOperationState.Error ? error : null;
                AutoRealEarHelper.LogMessage("RemOperation.UpdateState: " + Operation + " operation state updated: " + State);
                StateUpdated?.Invoke(this);
            }
        }
    }

    protected virtual void SetStatus(string status)
    {
        UpdateStatus(status);
    }

    protected virtual void SetStopped()
    {
        UpdateState(RemOperationState.Stopped);
    }

    protected virtual void SetError(RemToolError error)
    {
        UpdateState(RemOperationState.Error, error);
    }

    protected virtual void SetComplete()
    {
        UpdateState(RemOperationState.Complete);
    }

    public void Dispose()
    {
        Dispose(true);
    }

    /// <summary>
    /// Nothing is released here; subclasses override this to free resources.
    /// </summary>
    protected virtual void Dispose(bool disposing)
    {
    }
}
