using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Linq;
using ProFit.Framework.Components;

namespace ProFit.Framework.Undo
{
	/// <summary>
	/// Keeps undo and redo stacks of compressed snapshot files under a per-instance temporary
	/// directory and groups nested transactions into one step.
	/// </summary>
	public sealed class UndoManager : IUndoManager, IDisposable
	{
		private static readonly IBasicLog _log = BasicLogManager.GetLogger(typeof(UndoManager));

		/// <summary>
		/// Undo/redo data store directory container.
		/// </summary>
		private const string UndoBlobDirectory = "MineDexUndoBlobs";

		/// <summary>
		/// data item extension name
		/// </summary>
		private const string UndoFileExtension = ".dat";

		/// <summary>
		/// _undoStack holds the string of previous states that the UObject 
		/// can be returned to, the last string on the stack is the previous state
		/// </summary>
		private readonly UndoRedoStack _undoStack;

		/// <summary>
		/// _redoStack holds the strings of previous redo states that the UObject
		/// can hace been returned to by an Undo, the last string on the stack is 
		/// the previous redo state.
		/// </summary>
		private readonly UndoRedoStack _redoStack;

		private readonly UndoItemsToTrack _undoItemsToTrack;

		/// <summary>
		/// Number of nested undo transactions currently in progress.
		/// </summary>
		private long _transactionInProgressCounter;

		private string _undoRedoText;
		private Guid? _undoSyncId;
		/// <summary>
		/// Snapshot file used when undo pops the last entry; ClearStacks must set it before any
		/// transaction can begin.
		/// </summary>
		private string _fileNameOfStartingStateBeforeFirstUndo;

		/// <summary>
		/// Unique directory below the temporary path holding this manager's undo files.
		/// </summary>
		private readonly string _usersTemporaryDirectoryPath;

		/// <summary>
		/// Flag indicating that an undo/redo operation is in progress.
		/// </summary>
		private bool _undoRedoOperationInProgress;

		/// <summary>
		/// Flag to indicate transaction should be ignored.
		/// </summary>
		private bool _ignoreAllTransactions;

		/// <summary>
		/// Counter used to manage multiple <see cref="IgnoreUndoTransactionScope"/> instances.
		/// </summary>
		private int _ignoreTransactionScopeCount;

		/// <summary>
		/// Lock used in <see cref="IgnoreUndoTransactionScope"/>
		/// </summary>
		private object _ignoreTransactionScopeLock = new object();

		/// <summary>
		/// Set once the initial state has been converted during one reserialize call.
		/// </summary>
		private bool _initialStateReserialized;

		/// <summary>
		/// Context aware constructor.
		/// </summary>
		public UndoManager()
		{
			_undoStack = new UndoRedoStack();
			_redoStack = new UndoRedoStack();
			_ignoreAllTransactions = false;
			_undoItemsToTrack = new UndoItemsToTrack(this);

			// create a blob directory for this user.
			// make sure that the user directory is in fact unique
			do
			{
				// A fresh Guid-named subdirectory is tried until one does not exist yet, so two
				// managers never share a directory.
				_usersTemporaryDirectoryPath = System.IO.Path.Combine(System.IO.Path.GetTempPath(), 
					UndoBlobDirectory, Guid.NewGuid().ToString("N"));
			} while (Directory.Exists(_usersTemporaryDirectoryPath));

			try
			{
				// Because of the loop above the directory does not exist here, so the else branch
				// never runs.
				if (!Directory.Exists(_usersTemporaryDirectoryPath))
				{
					Directory.CreateDirectory(_usersTemporaryDirectoryPath);
				}
				else
				{
					// Get rid of old files
					Directory.Delete(_usersTemporaryDirectoryPath, true);
					Directory.CreateDirectory(_usersTemporaryDirectoryPath);
				}
			}
			catch (UnauthorizedAccessException uae)
			{
				// Only permission errors are wrapped; other IO failures propagate unchanged.
				throw new UndoFilePermissionException(
					string.Format(CultureInfo.InvariantCulture, "Error accessing {0}", _usersTemporaryDirectoryPath), uae);
			}
		}

		/// <summary>
		/// Raised when the undo stack has been changed.
		/// </summary>
		public event EventHandler UndoStackChanged;

		/// <summary>
		/// Raised when the redo stack has been changed.
		/// </summary>
		public event EventHandler RedoStackChanged;

		/// <summary>
		/// Raised when the redo stack is cleared.
		/// </summary>
		public event EventHandler RedoStackCleared;

		/// <summary>
		/// Raised when the ignore all transactions state has been changed.
		/// </summary>
		public event EventHandler IgnoreAllTransactionsChanged;

		/// <summary>
		/// Clear the undo and redo stacks and delete blobs from disc.
		/// </summary>
		public void ClearStacks()
		{
			// While transactions are ignored, clearing is skipped as well and the stacks and files
			// stay as they were.
			if (_ignoreAllTransactions)
			{
				return;
			}

			// record info for log before clearing stuff
			_log.Info("UndoRedo - Clearing Undo and Redo stacks");
			// Counts are taken before clearing so change events fire only when a stack actually
			// held entries.
			int redosToClear = _redoStack.Count();
			int undosToClear = _undoStack.Count();

			// clear away old blobs from disk
			DeleteBlobFiles(false);

			// as a catch, create first a Undo stack item by "Undoing" ALL the tracked items to their initial
			// state which would have been when the file was ready for the first Undo transaction to begin.
			// this must go in every time to catch potential changes before the first undo step.
			_fileNameOfStartingStateBeforeFirstUndo = WriteSerializedData(CheckForBlobDifference());
			foreach (UndoItemToTrack undoObjectItem in UndoItemsToTrack)
			{
				// Initial states are dropped because the starting-state file now covers every item
				// tracked at this point.
				undoObjectItem.InitialState = null;
			}

			_undoStack.Clear();
			_redoStack.Clear();

			if (redosToClear > 0)
			{
				FireRedoStackChangedEvent();
			}
			if (undosToClear > 0)
			{
				FireUndoStackChangedEvent();
			}
		}

		/// <summary>
		/// Carry out an undo.
		/// </summary>
		public void Undo(int stackIndex)
		{
			if (_ignoreAllTransactions)
			{
				return;
			}

			// stackIndex is zero-based; index 2 pops three entries and restores only the state
			// after the last pop.
			_log.Info($"UndoRedo - Undo ({stackIndex + 1}) items");
			// get the number of undos and redos so we can tell later if anything has happened
			// NOTE assumes that the undo text has been seeded with the stack item count
			int undoCountBefore = _undoStack.Count();
			int redoCountBefore = _redoStack.Count();

			//undo the required number of steps
			for (int i = 0; i <= undoCountBefore; i++)
			{
				// ignore steps which are not required
				if (i != stackIndex)
				{
					// don't take more steps than are available, some may be skipped
					if (_undoStack.Any())
					{
						// move undo item to redo stack
						_redoStack.Push(_undoStack.Pop());
						_log.Info("UndoRedo - Undid (moved to Redo): " + _redoStack.Peek().UndoRedoText + " [" +
						          _redoStack.Peek().BlobFileName + "]");
					}
				}
				else
				{
					// move undo item to redo stack
					var undoRedoStackItem = _undoStack.Pop();
					_redoStack.Push(undoRedoStackItem);
					_log.Info("UndoRedo - Undid (moved to Redo): " + _redoStack.Peek().UndoRedoText + " [" +
					          _redoStack.Peek().BlobFileName + "]");


					// get the blob data setting UObject as it should be after the undo step
					UndoBlobData data;
					// Once the stack is empty, the state from before the first recorded step is
					// the target.
					if (!_undoStack.Any())
					{
						// no undo steps left, so we must be undoing the very first operation, 
						// use the special base saved for this
						data = DeSerializeBlobsFromFile(_fileNameOfStartingStateBeforeFirstUndo);
					}
					else
					{
						data = DeSerializeBlobsFromFile(_undoStack.Peek().BlobFileName);
					}

					// Restoring moves the items while the transaction counter is raised, so any
					// begin and end events they raise stay nested and do not push a step.
					SetBlobStateIntoUndoItem(data);

					// MAKE SURE the item states are in synch with the undo stack state
					if (!_undoStack.Any())
					{
						// The same file is read twice; the second copy becomes the baseline for
						// change detection.
						data = DeSerializeBlobsFromFile(_fileNameOfStartingStateBeforeFirstUndo);
					}
					else
					{
						data = DeSerializeBlobsFromFile(_undoStack.Peek().BlobFileName);
					}
					// The snapshot is reserialized through SerializeToBytes, so it has the same
					// layout CheckForBlobDifference produces.
					_undoItemsToTrack.LastBlobState = data.SerializeToBytes();

					break;
				}
			}

			// tell the interested parties if needs be
			if (undoCountBefore != _undoStack.Count())
			{
				FireUndoStackChangedEvent();
			}
			if (redoCountBefore != _redoStack.Count())
			{
				FireRedoStackChangedEvent();
			}
		}

		/// <summary>
		/// Carry out an redo.
		/// </summary>
		public void Redo(int stackIndex)
		{
			if (_ignoreAllTransactions)
			{
				return;
			}

			_log.Info($"UndoRedo - Redo ({stackIndex + 1}) items");
			// get the number of undos and redos so we can tell later if anything has happened
			// NOTE assumes that the undo text has been seeded with the stack item count
			int undoCountBefore = _undoStack.Count();
			int redoCountBefore = _redoStack.Count();

			//redo the required number of steps
			for (int i = 0; i <= redoCountBefore; i++)
			{
				// ignore steps which are not required
				if (i != stackIndex)
				{
					// don't take more steps than are available, some may be skipped
					if (_redoStack.Any())
					{
						// move redo item to undo stack
						_undoStack.Push(_redoStack.Pop());
						_log.Info("UndoRedo - Redid (moved to Undo): " + _undoStack.Peek().UndoRedoText);
					}
				}
				else
				{
					// move redo item to undo stack
					var undoRedoStackItem = _redoStack.Pop();
					_undoStack.Push(undoRedoStackItem);
					_log.Info("UndoRedo - Redid (moved to Undo): " + _undoStack.Peek().UndoRedoText);

					// get the blob data setting UObject as it should be after the redo step
					var data = DeSerializeBlobsFromFile(undoRedoStackItem.BlobFileName);
					// LastBlobState is refreshed here as in Undo.
					SetBlobStateIntoUndoItem(data);
					_undoItemsToTrack.LastBlobState = DeSerializeBlobsFromFile(undoRedoStackItem.BlobFileName).SerializeToBytes();
					break;
				}
			}

			// tell the interested parties if needs be
			if (undoCountBefore != _undoStack.Count())
			{
				FireUndoStackChangedEvent();
			}
			if (redoCountBefore != _redoStack.Count())
			{
				FireRedoStackChangedEvent();
			}
		}

		/// <summary>
		/// Reserializes an undo item's data into a copy of the undo stack and in memory to a copy of the first undo
		/// file. This allows the item to reload from relevant data as part of a complex undo operation.
		/// </summary>
		/// <param name="undoItemToReserialize">The undo item to reserialize data for.</param>
		public void ReserializeForUndo(IReserializableUndoItem undoItemToReserialize)
		{
			//Create a staging collection for the new undo stack entries, since we 
			//	can't just enumerate down and add at the same time
			var newUndoEntries = new List<UndoRedoStackItem>();
			_initialStateReserialized = false;
			// Popping reverses order, so each new entry is inserted at the front to keep the
			// original bottom-to-top order when pushed back.
			while (_undoStack.Any())
			{
				//Get the old stack entry
				var undoRedoStackItem = _undoStack.Pop();
				//Create a new undo stack entry with the re-serialized undo item
				var newUndoRedoFilename = ReserializeIntoCopyOfOldBlob(undoItemToReserialize, undoRedoStackItem.BlobFileName);
				// Old blob files are not deleted here; the new entries point at freshly written
				// copies.
				newUndoEntries.Insert(0, new UndoRedoStackItem(undoRedoStackItem.UndoRedoText, newUndoRedoFilename,
					undoRedoStackItem.UndoSyncId));
			}
			//Re-add the enumerated stack entries to the stack
			foreach (UndoRedoStackItem stackItem in newUndoEntries)
			{
				_undoStack.Push(stackItem);
			}
			//Replace the blob for the first item in the stack
			_fileNameOfStartingStateBeforeFirstUndo = ReserializeIntoCopyOfOldBlob(undoItemToReserialize, _fileNameOfStartingStateBeforeFirstUndo);
			if (_undoStack.Any())
			{
				_undoItemsToTrack.LastBlobState = DeSerializeBlobsFromFile(_undoStack.Peek().BlobFileName).SerializeToBytes();
			}
		}

		private string ReserializeIntoCopyOfOldBlob(IReserializableUndoItem undoItemToReserialize, string oldBlobFilename)
		{
			var oldUndoBlobs = DeSerializeBlobsFromFile(oldBlobFilename);
			var newUndoBlobs = new UndoBlobData();
			bool foundUndoItem = false;
			foreach (UndoBlobDataItem blobDataItem in oldUndoBlobs)
			{
				// Matching is by instance id; other items' blobs are copied unchanged.
				if (undoItemToReserialize.UniqueObjectInstanceID.Equals(blobDataItem.UniqueObjectInstanceID))
				{
					byte[] newUndoItemData = undoItemToReserialize.ReserializeForUndo(blobDataItem.Data);
					newUndoBlobs.Add(new UndoBlobDataItem(undoItemToReserialize.UniqueObjectInstanceID, newUndoItemData));
					foundUndoItem = true;
				}
				else
				{
					newUndoBlobs.Add(blobDataItem);
				}
			}
			// If no snapshot held the item, its stored initial state is converted instead, since
			// restore falls back to that.
			if (!foundUndoItem)
			{
				// The undo item needs to be reserialized for the initial state
				var item = UndoItemsToTrack.Find(u => u.UndoItem == undoItemToReserialize);
				if (!_initialStateReserialized && item?.InitialState != null)
				{
					item.InitialState = undoItemToReserialize.ReserializeForUndo(item.InitialState);
					_initialStateReserialized = true;
				}
			}
			var globalizedUndoItemData = newUndoBlobs.SerializeToBytes();
			// WriteSerializedData replaces LastBlobState as a side effect; ReserializeForUndo then
			// sets the baseline to the top undo entry when there is one.
			return WriteSerializedData(globalizedUndoItemData);
		}

		/// <summary>
		/// Carry out an undo without redo.
		/// </summary>
		public void UndoWithoutRedo(int stackIndex)
		{
			if (_ignoreAllTransactions)
			{
				return;
			}

			// Same indexing as Undo, but entries passed before stackIndex are not popped, and the
			// popped entry is discarded rather than moved to redo.
			_log.Info($"UndoRedo - Undo ({stackIndex + 1}) items");
			// get the number of undos and redos so we can tell later if anything has happened
			// NOTE assumes that the undo text has been seeded with the stack item count
			int undoCountBefore = _undoStack.Count();

			//undo the required number of steps
			for (int i = 0; i <= undoCountBefore; i++)
			{
				// ignore steps which are not required
				if (i != stackIndex)
				{
					// don't take more steps than are available, some may be skipped
					if (_undoStack.Any())
					{
					}
				}
				else
				{
					// Only the entry at stackIndex is removed, and its blob file stays on disk.
					_undoStack.Pop();

					// get the blob data setting UObject as it should be after the undo step
					UndoBlobData data;
					if (!_undoStack.Any())
					{
						// no undo steps left, so we must be undoing the very first operation, 
						// use the special base saved for this
						data = DeSerializeBlobsFromFile(_fileNameOfStartingStateBeforeFirstUndo);
					}
					else
					{
						data = DeSerializeBlobsFromFile(_undoStack.Peek().BlobFileName);
					}
					SetBlobStateIntoUndoItem(data);

					// MAKE SURE the item states are in synch with the undo stack state
					if (!_undoStack.Any())
					{
						data = DeSerializeBlobsFromFile(_fileNameOfStartingStateBeforeFirstUndo);
					}
					else
					{
						data = DeSerializeBlobsFromFile(_undoStack.Peek().BlobFileName);
					}
					_undoItemsToTrack.LastBlobState = data.SerializeToBytes();

					break;
				}
			}

			if (undoCountBefore != _undoStack.Count())
			{
				FireUndoStackChangedEvent();
			}
		}

		/// <summary>
		/// Begins an undo/redo transaction.
		/// </summary>
		/// <param name="undoRedoText">The undo/redo text for the transaction</param>
		/// <param name="undoSyncId">The sync Id when the transaction is synchronised on the left and right sides</param>
		public void UndoTransactionBegin(string undoRedoText, Guid? undoSyncId = null)
		{
			if (_ignoreAllTransactions)
			{
				return;
			}

			// A transaction needs the starting-state file that ClearStacks writes, so ClearStacks
			// must run first.
			if (null == _fileNameOfStartingStateBeforeFirstUndo)
			{
				throw new UndoException(
					"Undo Manager needs the starting state of the transaction, please call clear stacks before trying to start an undo transaction");
			}

			// Nested begins only raise the counter; the outermost begin's text and sync id are
			// kept until the end call.
			_transactionInProgressCounter++;
			if (1 == _transactionInProgressCounter)
			{
				_undoRedoText = undoRedoText;
				_undoSyncId = undoSyncId;
			}
		}

		/// <summary>
		/// Completes an undo/redo transaction.
		/// </summary>
		/// <param name="undoRedoText">The undo/redo text for the transaction</param>
		/// <param name="undoSyncId">The sync Id when the transaction is synchronised on the left and right sides</param>
		public bool UndoTransactionEnd(string undoRedoText, Guid? undoSyncId = null)
		{
			if (_ignoreAllTransactions)
			{
				return false;
			}

			// The end call's text and sync id replace those from the outermost begin whenever they
			// differ.
			if (_undoRedoText == null || !_undoRedoText.Equals(undoRedoText))
			{
				_undoRedoText = undoRedoText;
			}
			if (!_undoSyncId.HasValue || !_undoSyncId.Equals(undoSyncId))
			{
				_undoSyncId = undoSyncId;
			}
			return UndoTransactionEnd();
		}

		/// <summary>
		/// Completes an undo/redo transaction.
		/// </summary>
		/// <remarks>This must be called when transation is ending inorder to <see cref="IgnoreUndoRedoTransactions"/>
		/// function correctly.</remarks>
		/// <returns>True if the redo stack was cleared</returns>
		public bool UndoTransactionEnd()
		{
			// Passing true means a transaction that records a step throws away the redo history.
			return UndoTransactionEndPrivate(true);
		}

		private void ClearRedoStack()
		{
			// clear all redo blobs off disk and also off stack
			if (_redoStack.Any())
			{
				// The redo stack is emptied and the cleared event fires even if deleting a file
				// throws.
				try
				{
					// delete the blob data
					DeleteBlobFiles(true);
				}
				finally
				{
					_redoStack.Clear();
					FireRedoStackClearedEvent();
				}
			}
		}

		private bool UndoTransactionEndPrivate(bool clearRedoStack)
		{
			if (_ignoreAllTransactions)
			{
				return false;
			}

			// The counter is decremented without a floor, so an unmatched end drives it negative
			// and no step is recorded until the count returns to zero.
			_transactionInProgressCounter--;
			// only add to the undo stack when all transactions in progress are complete
			// because it is at this time that the state has changed
			if (0 == _transactionInProgressCounter)
			{
				// don't add item to undo stack if the item's state has been left unchanged.
				var undoBlobData = CheckForBlobDifference();
				// A null blob means the snapshot matched the last one, so no step is pushed and
				// the redo stack survives.
				if (undoBlobData != null)
				{
					if (clearRedoStack)
					{
						// other than for undo transactions, new undoable transactions clear the redo stack.
						ClearRedoStack();
					}

					// the UndoRedo stack is about to be set so tell all those that get changed
					var undoRedoStackItem =
						new UndoRedoStackItem(_undoRedoText, WriteSerializedData(undoBlobData), _undoSyncId);
					UndoStack.Push(undoRedoStackItem);
					_log.Info($"UndoRedo - Adding to Undo stack -> {undoRedoStackItem.UndoRedoText} [{undoRedoStackItem.BlobFileName}]");

					// Both events fire even when the redo stack was already empty.
					FireRedoStackChangedEvent();
					FireUndoStackChangedEvent();
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// Should be called when a transaction rollback occurs.
		/// </summary>
		public void UndoTransactionRollBack()
		{
			// Undo the last client update because it was rolled back
			var undoStackItemCount = UndoStack.Count();
			// Passing false keeps the redo stack; if a step was pushed, the count taken before is
			// the zero-based index of that new top entry.
			UndoTransactionEndPrivate(false);
			if (undoStackItemCount != UndoStack.Count())
			{
				// Undo without redo drops the rolled-back step and restores the state below it.
				UndoWithoutRedo(undoStackItemCount);
			}
		}

		/// <summary>
		/// Abort an undo/redo transaction. NOTE this does not undo the transaction.
		/// </summary>
		public void UndoTransactionAbort()
		{
			if (_ignoreAllTransactions)
			{
				return;
			}

			// The counter goes down without recording anything; if this was the outermost level
			// the changes are folded into the next recorded step.
			_transactionInProgressCounter--;
		}

		/// <summary>
		/// Do not use ths unless one is 100% sure about the consequences and relations to the backend.
		/// This should never be set by the UI.
		/// Set IgnoreAllTransactions to bool.
		/// Notes: IgnoreAllTransaction is used internaly by Undointernal wrt collision
		/// test. The purpose of this property is to avoid firing undo and other events caused
		/// by a backend calculation and only used to show data not used for fingerprint calculation.
		/// </summary>
		/// <param name="ignore"></param>
		public void SetIgnoreAllTransactionsWithoutFiringEvent(bool ignore)
		{
			// Setting the field directly skips IgnoreAllTransactionsChanged and bypasses the scope
			// count.
			_ignoreAllTransactions = ignore;
		}

		/// <summary>
		/// For a given undo file, extract the zipped back up, but retain datastamps etc.
		/// </summary>
		/// <param name="filename"></param>
		/// <returns></returns>
		public string ConvertUndoFileForEmail(string filename)
		{
			// get the raw data first (needed for restoring state)
			var data = DeSerializeBlobsFromFile(filename);

			var tempDirectory = System.IO.Path.Combine(_usersTemporaryDirectoryPath, "temp");
			if (!Directory.Exists(tempDirectory))
			{
				Directory.CreateDirectory(tempDirectory);
			}

			// The copy keeps the same name but sits in the temp subfolder, which makes it distinct
			// from the stored undo file.
			var tempFilePath = System.IO.Path.Combine(tempDirectory, filename + UndoFileExtension);

			// we need to control dates on the raw undo file
			var rawUndoFileInfo = new FileInfo(
				System.IO.Path.Combine(_usersTemporaryDirectoryPath, filename + UndoFileExtension));
			DateTime rawUndoFileInfoLastWriteTime = rawUndoFileInfo.LastWriteTime;
			DateTime rawUndoFileInfoCreationTime = rawUndoFileInfo.CreationTime;

			using (var outFile = new FileStream(tempFilePath, FileMode.Create))
			{
				using (var compressionStream = new DeflateStream(outFile, CompressionMode.Compress))
				{
					// Every blob item is written into the one compressed stream.
					foreach (UndoBlobDataItem dataItem in data)
					{
						compressionStream.Write(dataItem.Data, 0, dataItem.Data.Length);
					}
				}
				var tempFileInfo = new FileInfo(tempFilePath);
				// Dates are set inside the using block while the stream is still open.
				tempFileInfo.CreationTime = rawUndoFileInfoCreationTime;
				tempFileInfo.LastWriteTime = rawUndoFileInfoLastWriteTime;
			}
			return tempFilePath;
		}

		public IDisposable AcquireIgnoreTransactionsScope()
		{
			// Scopes nest; transactions stay ignored until every acquired scope has been disposed.
			return new IgnoreUndoTransactionScope(this);
		}

		/// <summary>
		/// Container used to manage the stack <see cref="UndoRedoStackItem"/> items plus references to the data
		/// files held on disk for each undo/redo step.
		/// </summary>
		public UndoItemsToTrack UndoItemsToTrack => _undoItemsToTrack;

		/// <summary>
		/// Container used to manage the stack <see cref="UndoRedoStackItem"/> items plus references to the data
		/// files held on disk for each undo step.
		/// </summary>
		public UndoRedoStack UndoStack => _undoStack;

		/// <summary>
		/// Container used to manage the stack <see cref="UndoRedoStackItem"/> items plus references to the data
		/// files held on disk for each redo step.
		/// </summary>
		public UndoRedoStack RedoStack => _redoStack;

		/// <summary>
		/// Controls a transaction in progress flag i.e. true if an undo/redo operation is in progress otherwise false.
		/// </summary>
		public bool UndoRedoOperationInProgress => _undoRedoOperationInProgress;

		/// <summary>
		/// Gets the directory path where undo files are stored
		/// </summary>
		public string UndoDirectory => _usersTemporaryDirectoryPath;

		public bool IgnoreAllTransactions
		{
			get => _ignoreAllTransactions;

			private set
			{
				if (_ignoreAllTransactions == value)
				{
					return;
				}

				_ignoreAllTransactions = value;
				// The event fires only on a real change, so nested scopes raise it once when they
				// enter and once when they leave.
				FireIgnoreAllTransactionsChangedEvent();
			}
		}

		// ---------------------------- Event firings

		private void FireUndoStackChangedEvent()
		{
			UndoStackChanged?.Invoke(this, EventArgs.Empty);
		}

		private void FireRedoStackChangedEvent()
		{
			RedoStackChanged?.Invoke(this, EventArgs.Empty);
		}

		private void FireRedoStackClearedEvent()
		{
			RedoStackCleared?.Invoke(this, EventArgs.Empty);
		}

		private void FireIgnoreAllTransactionsChangedEvent()
		{
			IgnoreAllTransactionsChanged?.Invoke(this, EventArgs.Empty);
		}

		//-----------------Tracking objects from ObjectsToTrack------------------
		/// <summary>
		/// when an endUpdate, check to see that an update has actually taken place.
		/// </summary>
		/// <returns>Data state as blob if the uobjects being tracked have been changed, or null if not.</returns>
		private byte[] CheckForBlobDifference()
		{
			// put the blob into the UndoBlobData class ready for serializing.

			// each sub-item is generated by getting each UObject to serialize itself.
			var undoBlobData = new UndoBlobData();
			// Item order follows the tracked list, so reordering or adding items produces a
			// different blob even when no state changed.
			foreach (UndoItemToTrack undoItemToTrack in UndoItemsToTrack)
			{
				undoBlobData.Add(new UndoBlobDataItem(undoItemToTrack.UndoItem.UniqueObjectInstanceID,
					undoItemToTrack.UndoItem.SerializeForUndo()));
			}
			// replace all that data we just had
			var dataBlob = undoBlobData.SerializeToBytes();

			// compare the data blobs before committing
			if (_undoItemsToTrack.LastBlobState != null)
			{
				// don't add item to undo stack if the item's state has been left unchanged.
				var theBytes = _undoItemsToTrack.LastBlobState;
				bool areTheSame = true;
				var theLength = theBytes.Length;
				var theNewLength = dataBlob.Length;
				// Different lengths count as a change without comparing bytes.
				if (theNewLength == theLength)
				{
					// check the data to confirm the match
					for (int i = 0; i < theNewLength; i++)
					{
						if (dataBlob[i] != theBytes[i])
						{
							areTheSame = false;
							break;
						}
					}

					// abort addition (just returns null)
					if (areTheSame)
						return null;
				}
			}

			// commit before returning
			return dataBlob;
		}

		/// <summary>
		/// Serialize blob first serialzing into memory and then writing that to file
		/// The blob should be retained in memory until the last moment - this is so the
		/// blob can be compared with the environment without reading from disk
		/// </summary>
		/// <param name="dataBlob"></param>
		/// <returns>Filename where serialized data written</returns>
		private string WriteSerializedData(byte[] dataBlob)
		{
			// commit the blob to RAM first for speed.
			_undoItemsToTrack.LastBlobState = dataBlob;

			// generate a unique filename for the data
			var dataFilename2 = Guid.NewGuid().ToString();

			// now attempt to blat to disk
			try
			{
				// make sure the undo directory is still there
				if (!Directory.Exists(_usersTemporaryDirectoryPath))
				{
					// The directory is recreated if something removed it while the session was
					// running.
					Directory.CreateDirectory(_usersTemporaryDirectoryPath);
				}

				// Stroke forwards - write to the file
				using (var outFile = new FileStream(System.IO.Path.Combine(_usersTemporaryDirectoryPath, dataFilename2 + UndoFileExtension), FileMode.Create))
				{
					// The blob is written through Deflate only, with no header, and
					// DeSerializeBlobsFromFile reads it back the same way.
					using (var compressionStream = new DeflateStream(outFile, CompressionMode.Compress))
					{
						if (_undoItemsToTrack.LastBlobState != null)
						{
							compressionStream.Write(_undoItemsToTrack.LastBlobState, 0,
								_undoItemsToTrack.LastBlobState.Length);
						}
					}
				}
			}
			catch (UnauthorizedAccessException uae)
			{
				throw new UndoFilePermissionException(
					string.Format(CultureInfo.InvariantCulture, "Error accessing {0}", _usersTemporaryDirectoryPath), uae);
			}
			catch (IOException ioex)
			{
				// IO failures during writing become UndoException, while a read failure becomes
				// UndoFileMissingException.
				throw new UndoException(ioex.Message, ioex);
			}
			return dataFilename2;
		}

		/// <summary>
		/// Reads and deserializes the blob data stored in an undo/redo file. If the file is missing the stacks are
		/// cleared and an <see cref="UndoFileMissingException"/> is raised.
		/// </summary>
		/// <param name="fileName">Filename (without extension) to read</param>
		private UndoBlobData DeSerializeBlobsFromFile(string fileName)
		{
			UndoBlobData result;
			try
			{
				// read from the file
				using (var stream =
					new FileStream(System.IO.Path.Combine(_usersTemporaryDirectoryPath, fileName + UndoFileExtension), FileMode.Open)
				)
				{
					using (var compressionStream = new DeflateStream(stream, CompressionMode.Decompress))
					{
						result = UndoBlobData.Deserialize(compressionStream);
					}
				}
			}
			catch (UnauthorizedAccessException uae)
			{
				throw new UndoFilePermissionException(
					string.Format(CultureInfo.InvariantCulture, "Error accessing {0}", _usersTemporaryDirectoryPath), uae);
			}
			catch (IOException ioex)
			{
				_log.Info("UndoRedo - IO Exception");
				// Any IO error while reading, not only a missing file, clears both stacks and
				// writes a new starting state before throwing.
				ClearStacks();
				throw new UndoFileMissingException(@"Undo File not found", ioex);
			}
			catch (System.Runtime.Serialization.SerializationException ioex)
			{
				throw new UndoException(@"Failed to Serialize the Undo Blob: " + ioex.Message, ioex);
			}

			return result;
		}

		private void SetBlobStateIntoUndoItem(UndoBlobData data)
		{
			// Callers can check UndoRedoOperationInProgress during DeserializeIntoForUndo to tell
			// a restore from a user edit.
			_undoRedoOperationInProgress = true;
			try
			{
				// set the blob data into the uobject(s)
				// each UObject will pull out the relevant part of data.
				foreach (var undoItemToTrack in _undoItemsToTrack)
				{
					bool foundBlobData = false;
					foreach (UndoBlobDataItem blobDataItem in data)
					{
						if (blobDataItem.UniqueObjectInstanceID.Equals(undoItemToTrack.UndoItem.UniqueObjectInstanceID))
						{
							// The raised counter keeps transaction ends raised by the item during
							// restore from reaching zero and recording a step.
							_transactionInProgressCounter++;
							try
							{
								undoItemToTrack.UndoItem.DeserializeIntoForUndo(blobDataItem.Data);
								// The break inside try still runs finally, which marks the blob as
								// found.
								break;
							}
							finally
							{
								_transactionInProgressCounter--;
								foundBlobData = true;
							}
						}
					}
					// An item absent from the snapshot, typically one added after it was taken,
					// falls back to its initial state when one is stored.
					if (!foundBlobData && null != undoItemToTrack.InitialState)
					{
						_transactionInProgressCounter++;
						try
						{
							undoItemToTrack.UndoItem.DeserializeIntoForUndo(undoItemToTrack.InitialState);
						}
						finally
						{
							_transactionInProgressCounter--;
						}
					}
				}
			}
			finally
			{
				_undoRedoOperationInProgress = false;
			}
		}

		private void DeleteBlobFiles(bool removeOnlyRedoFiles)
		{
			//  delete undo files, if required too.
			if (!removeOnlyRedoFiles)
			{
				foreach (UndoRedoStackItem undoStackItem in _undoStack)
				{
					DeleteUndoRedoFile(undoStackItem.BlobFileName);
				}

				// The starting-state file is deleted only on a full clear, never on a redo-only
				// clear.
				if (_fileNameOfStartingStateBeforeFirstUndo != null)
				{
					// delete the fake initial state file for the first undo too
					DeleteUndoRedoFile(_fileNameOfStartingStateBeforeFirstUndo);
				}

				_undoItemsToTrack.LastBlobState = null;
			}

			// delete the redo too
			foreach (UndoRedoStackItem redoStackItem in _redoStack)
			{
				DeleteUndoRedoFile(redoStackItem.BlobFileName);
			}
		}

		private void DeleteUndoRedoFile(string FileNameNoExtension)
		{
			string fileName = System.IO.Path.Combine(_usersTemporaryDirectoryPath, FileNameNoExtension + UndoFileExtension);
			try
			{
				if (File.Exists(fileName))
				{
					// A file already gone is skipped silently; only permission errors are
					// rethrown.
					File.Delete(fileName);
				}
			}
			catch (UnauthorizedAccessException uae)
			{
				throw new UndoFilePermissionException(
					string.Format(CultureInfo.InvariantCulture, "Error accessing {0}", fileName), uae);
			}
		}

		/// <summary>
		/// Called whenever the manager is shutdown.
		/// </summary>
		public void Dispose()
		{
			// Delete the undo blob directory and its contents, and that is all,
			// there are no upstream references to eal with.
			try
			{
				var directoryToDelete = _usersTemporaryDirectoryPath;
				if (Directory.Exists(directoryToDelete))
				{
					// Only this manager's own directory is deleted.
					Directory.Delete(directoryToDelete, true);
				}
			}
			catch (Exception ex)
			{
				_log.Info("UndoManager Dispose caught and ignored an exception", ex);
			}
			// Clear is List.Clear and does not go through Remove, so event handlers stay attached
			// to the items.
			UndoItemsToTrack?.Clear();
		}

		private class IgnoreUndoTransactionScope : IDisposable
		{
			private UndoManager _undoManager;

			public IgnoreUndoTransactionScope(UndoManager undoManager)
			{
				_undoManager = undoManager;
				// The count and the flag are changed under one lock so scopes opened and closed
				// concurrently leave a consistent state.
				lock (_undoManager._ignoreTransactionScopeLock)
				{
					_undoManager._ignoreTransactionScopeCount++;
					_undoManager.IgnoreAllTransactions = true;
				}
			}

			public void Dispose()
			{
				if (_undoManager != null)
				{
					lock (_undoManager._ignoreTransactionScopeLock)
					{
						_undoManager._ignoreTransactionScopeCount--;
						if (_undoManager._ignoreTransactionScopeCount == 0)
						{
							_undoManager.IgnoreAllTransactions = false;
						}

						// Nulling the manager makes a second Dispose a no-op, so the count cannot
						// be decremented twice.
						_undoManager = null;
					}
				}
			}
		}
	}
}
