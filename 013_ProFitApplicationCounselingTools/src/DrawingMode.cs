/*
 * Lists freehand and shape drawing modes, plus None for no drawing.
 */
namespace ProFit.Application.CounselingTools
{
    public enum DrawingMode
    {
        None,
        Freehand,
        Ellipse,
        Rectangle,
        Line,
        Arrow
    }
}
