/*
 * Coordinates loading and clearing of parsed injection data for both sides of a binaural fitting.
 * BindToComponent replaces one side's adapter via the factory; LoadFile parses a file once and
 * hands each bound adapter its side's half; ClearData resets every adapter. Loading and clearing
 * each run inside one binaural undo transaction, and the manager keeps the last loaded file and
 * data.
 */
using PRINOZO.App.HearingAid;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.VirtualFitting.HearingAid;
using ProFit.Application.FittingLogicCore.EventTransactions;
using ProFit.Framework.Components;

namespace ProFit.Application.FittingLogicCore.Managers.DataInjection
{
    public class BinauralDataInjectionManager<TData> where TData : ILoadedData
    {
        private readonly IBinauralEventTransactionManager _eventTransactionManager;

        private readonly IDataInjectionFactory<TData> _adapterFactory;

        /// <summary>
        /// Starts as an empty pair but ClearData sets it to null, so readers must handle both.
        /// </summary>
        public IReadOnlyPair<TData> CurrentlyLoadedData { get; private set; } = new Pair<TData>();

        private readonly IPair<IMonauralDataInjectionAdapter<TData>> _adapters = new Pair<IMonauralDataInjectionAdapter<TData>>();

        public BinauralDataInjectionManager(IBinauralEventTransactionManager eventTransactionManager, IDataInjectionFactory<TData> adapterFactory)
        {
            _eventTransactionManager = eventTransactionManager;
            _adapterFactory = adapterFactory;
        }

        public MonitoredFile CurrentlyLoadedFile { get; private set; }

        public string FilePattern => _adapterFactory.FilePattern;

        public string DataShape => _adapterFactory.DataShape;

        public void BindToComponent(Side side, IMarketedHearingAidController controller)
        {
            // The old adapter is disposed before a new one is requested, so a failed TryCreate
            // leaves that side with no adapter.
            if (_adapters[side] != null)
            {
                _adapters[side]?.Dispose();
                _adapters[side] = null;
            }

            if (_adapterFactory.TryCreate(side, controller?.HearingAidController?.VirtualHearingAid, out var v))
            {
                _adapters[side] = v;
            }
        }

        public void LoadFile(MonitoredFile file)
        {
            var context = new EventTransactionContext(TransactionType.Undo)
            {
                UndoText = "Load File"
            };

            using (_eventTransactionManager.CreateTransactionOnSide(context, FittingSide.Binaural))
            {
                try
                {
                    var data = _adapterFactory.ParseDataFile(file);
                    foreach (var adapter in _adapters)
                    {
                        // Each adapter takes the half of the parsed pair that matches its own
                        // Side.
                        adapter.LoadMeasuredData(data[adapter.Side]);
                    }

                    // State is updated only after every adapter accepted its data, so a parse or
                    // load failure keeps the previous file and data.
                    CurrentlyLoadedFile = file;
                    CurrentlyLoadedData = data;
                }
                catch
                {
                    // Marks the transaction for rollback so partial changes from adapters loaded
                    // before the failure can be discarded; the exception still propagates.
                    context.UndoOperation = UndoOperation.Rollback;
                    throw;
                }
            }
        }

        public void ClearData()
        {
            var context = new EventTransactionContext(TransactionType.Undo)
            {
                UndoText = "Clear Injected Data"
            };

            using (_eventTransactionManager.CreateTransactionOnSide(context, FittingSide.Binaural))
            {
                foreach (var adapter in _adapters)
                {
                    adapter.ResetData();
                }
                CurrentlyLoadedFile = null;
                CurrentlyLoadedData = null;
            }
        }
    }
}
