/*
 * Holds an undo text together with a reversed flag and an undo-text type option, all read-only
 * once constructed.
 */
namespace ProFit.Application.FittingViews.AdjustmentBinding
{
    public class AdjustmentUndoTextInfo
    {
        public string UndoText { get; }
        public bool IsReversed { get; }
        public UndoTextTypeOption UndoTextType { get; }

        /// <summary>
        /// The one-argument form chains to the full constructor with isReversed false and
        /// UseBaseText, so only the text varies.
        /// </summary>
        public AdjustmentUndoTextInfo(string undoText) : this(undoText, false, UndoTextTypeOption.UseBaseText)
        {
            UndoText = undoText;
        }

        public AdjustmentUndoTextInfo(string undoText, bool isReversed, UndoTextTypeOption undoTextType)
        {
            UndoText = undoText;
            IsReversed = isReversed;
            UndoTextType = undoTextType;
        }
    }
}
