/*
 * View model for one history entry, holding its text and position and reporting selection changes
 * and execution to its owning UndoRedoHistoryViewModel.
 */
#region

using Zenrovio.Shared.Framework.MVVM;

#endregion

namespace ProFit.Application.Main.Toolbars
{
    public class UndoRedoItem : PropertyChangedViewModel
    {
        #region Fields

        /// <summary>
        /// Back reference used both to refresh the parent's summary text and to run the undo or
        /// redo.
        /// </summary>
        private UndoRedoHistoryViewModel _parentVM;
        private bool _isSelected;
        #endregion

        #region Constructor

        public UndoRedoItem(string undoRedoText, int index, UndoRedoHistoryViewModel parentVM)
        {
            UndoRedoText = undoRedoText;
            Index = index;
            _parentVM = parentVM;
        }
        #endregion

        #region Properties

        public string UndoRedoText { get; private set; }
        public int Index { get; private set; }

        public bool IsSelected
        {
            get
            {
                return _isSelected;
            }

            set
            {
                // The parent refreshes only when SetProperty reports a changed value, so setting
                // the same value again raises nothing.
                if (SetProperty(ref _isSelected, value, () => IsSelected))
                {
                    _parentVM.UpdateText();
                }
            }
        }
        #endregion

        #region Methods

        #region Public

        /// <summary>
        /// Passes this entry's position so the parent undoes or redoes up to it.
        /// </summary>
        public void ExecuteUndoRedo()
        {
            _parentVM.ExecuteUndoRedo(Index);
        }

        public override string ToString()
        {
            return UndoRedoText;
        }
        #endregion
        #endregion
    }
}
