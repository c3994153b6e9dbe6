using System;
using ProFit.Application.FittingLogicCore;
using ProFit.Framework.Components;
using ProFitStringEnums;

namespace ProFit.Application.Main.Commands.Menu
{
    /// <summary>
    /// Menu command that redoes the latest undone change; enabled while the redo stack holds an
    /// item and no undo or redo is running.
    /// </summary>
    internal class RedoCommand : ButtonCommandBase
    {
        public RedoCommand(UIActionCategory uiActionCategory)
            : base(uiActionCategory)
        {
            GlobalFittingData.Instance.UndoMgr.RedoStackChanged += OnStackChanged;
            GlobalFittingData.Instance.UndoMgr.RedoStackCleared += OnStackChanged;
        }

        public override string Caption => UITranslator.GetString(ProFitStringKeys.RedoCapital);

        private void OnStackChanged(object sender, EventArgs e)
        {
            FireCanExecuteChanged();
        }

        public override bool CanExecute(object parameter)
        {
            return base.CanExecute(parameter) && UndoRedoManager.RedoItemsExist && !UndoRedoManager.IsUndoInProcess && !UndoRedoManager.IsRedoInProcess;
        }

        public override void Execute(object parameter)
        {
            // Index 0 is the item at the top of the stack.
            UndoRedoManager.Redo(0);
        }
    }
}
