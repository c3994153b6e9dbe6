/*
 * Names the editor views: Numeric, Speech and Notes.
 */
namespace ProFit.Application.GlobalViews.AudiogramEditor.Accordion
{
    public enum AudiogramEditorViewType
    {
        Numeric,
        Speech,
        Notes
    }
}
