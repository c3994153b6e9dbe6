/*
 * Keeps one process-wide UndoManager behind a lazily created singleton and exposes it only through
 * the IUndoManager interface.
 */
using ProFit.Framework.Undo;

namespace ProFit.Application.FittingLogicCore
{
    public class GlobalFittingData
    {
        private static GlobalFittingData _instance;

        private readonly UndoManager _undoMgr;

        /// <summary>
        /// Private, so the only instance is the one Instance creates.
        /// </summary>
        private GlobalFittingData()
        {
            _undoMgr = new UndoManager();
        }

        public static GlobalFittingData Instance
        {
            get { return _instance ?? (_instance = new GlobalFittingData()); }
        }

        public IUndoManager UndoMgr
        {
            get { return _undoMgr; }
        }
    }
}
