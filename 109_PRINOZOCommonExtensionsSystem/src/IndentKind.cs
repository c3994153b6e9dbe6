namespace PRINOZO.Common.Extensions.System
{
    /// <summary>
    /// The brackets an indented region of an <see cref="IndentedMultilineTextWriter"/> opens and
    /// closes with; None writes no brackets.
    /// </summary>
    public enum IndentKind
    {
        None,
        Curly,
        Parentheses,
        Square,
        Angle
    }
}
