/*
 * Selects which history operation applies: undo or redo.
 */
namespace ProFit.Application.Main.Toolbars
{
    public enum UndoRedoMode
    {
        Undo,
        Redo
    }
}
