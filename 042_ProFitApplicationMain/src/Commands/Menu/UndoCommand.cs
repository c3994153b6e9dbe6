using System;
using ProFit.Application.FittingLogicCore;
using ProFit.Framework.Components;
using ProFitStringEnums;

namespace ProFit.Application.Main.Commands.Menu
{
    /// <summary>
    /// Menu command that undoes the latest recorded change; enabled while the undo stack holds an
    /// item and no undo or redo is running.
    /// </summary>
    internal class UndoCommand : ButtonCommandBase
    {
        public UndoCommand(UIActionCategory uiActionCategory)
            : base(uiActionCategory)
        {
            GlobalFittingData.Instance.UndoMgr.UndoStackChanged += OnStackChanged;
        }

        public override string Caption => UITranslator.GetString(ProFitStringKeys.UndoCapital);

        private void OnStackChanged(object sender, EventArgs e)
        {
            FireCanExecuteChanged();
        }

        public override bool CanExecute(object parameter)
        {
            return base.CanExecute(parameter) && UndoRedoManager.UndoItemsExist && !UndoRedoManager.IsUndoInProcess && !UndoRedoManager.IsRedoInProcess;
        }

        public override void Execute(object parameter)
        {
            // Index 0 is the item at the top of the stack.
            UndoRedoManager.Undo(0);
        }
    }
}
