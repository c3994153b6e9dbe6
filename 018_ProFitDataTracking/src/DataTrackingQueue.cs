using System;
using System.Collections;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;


namespace ProFit.DataTracking
{
    /// <summary>
    /// Queue to accept data tracking items from multiple threads for processing
    /// </summary>
    public class DataTrackingQueue : IDisposable
    {
        private readonly Queue _syncedDataTrackingQueue;
        private readonly AutoResetEvent _queueUpdatedAutoResetEvent = new AutoResetEvent(false);
        private Task _processorTask;
        private CancellationTokenSource _threadCanceler;
        private readonly object _lockObject = new object();
        private bool _pauseProcessing;

        /// <summary>
        /// Default Constructor for a DataTrackingQueue
        /// </summary>
        public DataTrackingQueue()
        {
            var newQueue = new Queue();
            // The synchronized wrapper lets producers enqueue from any thread while the processor
            // task dequeues.
            _syncedDataTrackingQueue = Queue.Synchronized(newQueue);
        }

        /// <summary>
        /// Starts processing tasks that may be set onto the queue
        /// </summary>
        public void StartProcessing()
        {
            // This guard only skips a running task, so a call made while the task is still
            // starting or waiting to run creates a second processor.
            if (_processorTask?.Status == TaskStatus.Running)
                return;

            // setup a processor task to wait on incoming item here 
            _threadCanceler = new CancellationTokenSource();
            // The token only stops the task if it is cancelled before the task starts; after that,
            // the loop's wait on the token handle ends it.
            _processorTask = new Task(() => ProcessorTask(this), _threadCanceler.Token);
            _processorTask.Start();

            // If there is all ready data in queue start it rolling. 
            if (_syncedDataTrackingQueue.Count > 0)
                _queueUpdatedAutoResetEvent.Set();
        }

        /// <summary>
        /// Stops any further processing from occuring. Best to call Dispose also
        /// to handle cleaning up resources.
        /// </summary>
        public void StopProcessing()
        {
            _threadCanceler?.Cancel();
        }

        /// <summary>
        /// Task that processes items in the background.
        /// </summary>
        /// <param name="parent"></param>
        private void ProcessorTask(DataTrackingQueue parent)
        {
            // The order here must match CancellationType, because WaitAny returns the array index
            // of the signalled handle.
            WaitHandle[] handles =
            {
                parent._queueUpdatedAutoResetEvent,
                _threadCanceler.Token.WaitHandle
            };

            int index;
            do
            {
                index = WaitHandle.WaitAny(handles);
                // While paused, items stay queued and are not picked up again until the next
                // signal wakes this loop.
                while (_syncedDataTrackingQueue.Count > 0 && PauseProcessing == false)
                {
                    // There is an item, process it
                    object nextItem = _syncedDataTrackingQueue.Dequeue();
                    if (nextItem is DataTrackingQueueInstrument)
                    {
                        DataTrackingQueueInstrument db = (DataTrackingQueueInstrument)nextItem;
                        DataTrackingFileOperations.WriteInstrument(db.XML, db.IsFittingStart, db.IsLeftSide);
                        continue;
                    }
                    // Anything that is not an instrument is passed on as a list of strings; any
                    // other type arrives as null.
                    DataTrackingFileOperations.WriteXMLToLogFile(nextItem as IList<string>);
                }

            } while (CancellationType.ExitThread != (CancellationType)index);
            // there is no data tracking to log anymore
            // finished processing
        }

        /// <summary>
        /// Adds an item to the queue to be processed.
        /// </summary>
        /// <param name="XML"></param>
        /// <param name="startFitting"></param>
        /// <param name="left"></param>
        public void AddInstrument(string XML, bool startFitting, bool left)
        {
            DataTrackingQueueInstrument newItem = new DataTrackingQueueInstrument();
            newItem.XML = XML;
            newItem.IsFittingStart = startFitting;
            newItem.IsLeftSide = left;
            // Enqueue before Set, so the woken processor finds the item already in the queue.
            _syncedDataTrackingQueue.Enqueue(newItem);
            _queueUpdatedAutoResetEvent.Set();
        }

        /// <summary>
        /// Pauses queue processing while an item is written directly to the log.
        /// </summary>
        private bool PauseProcessing
        {
            get
            {
                return _pauseProcessing;
            }
            set
            {
                lock (_lockObject)
                {
                    _pauseProcessing = value;
                }
            }
        }

        /// <summary>
        /// Adds a Data Tracking Item to be processed.
        /// </summary>
        /// <param name="dataTrackingItem"></param>
        /// <param name="SkipQueue"></param>
        public void AddDataTrackingItem(IList<string> dataTrackingItem, bool SkipQueue = false)
        {
            if (SkipQueue)
            {
                // This writes on the caller's thread while the processor may already be inside a
                // write; the file operations' own lock keeps the two writes apart.
                PauseProcessing = true;
                DataTrackingFileOperations.WriteXMLToLogFile(dataTrackingItem);
                PauseProcessing = false;
            }
            else
            {
                _syncedDataTrackingQueue.Enqueue(dataTrackingItem);
                _queueUpdatedAutoResetEvent.Set();
            }
        }

        /// <summary>
        /// Standard Disposable interface must call for proper cleanup
        /// </summary>
        public void Dispose()
        {
            StopProcessing();

            // Wait a reasonable amount of time for our task to cleanup
            DateTime waitTime = DateTime.Now + TimeSpan.FromSeconds(2);

            if (_processorTask != null)
            {
                // A busy wait of up to two seconds for the task to see the cancellation and leave
                // its loop.
                while (_processorTask.Status == TaskStatus.Running && DateTime.Now < waitTime)
                {
                    // Wait until timeout or stopped on own
                };

                // A Task that is still running cannot be disposed; Dispose throws in that case.
                if (_processorTask.IsCompleted)
                    _processorTask.Dispose();
            }

            _threadCanceler?.Dispose();
            _queueUpdatedAutoResetEvent?.Dispose();
        }
    }
}
