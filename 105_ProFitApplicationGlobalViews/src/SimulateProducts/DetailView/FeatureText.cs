/*
 * Turns one feature line into a list entry, using the markers {0} and {1} in its text to decide
 * whether it is a top-level line, a first-indent sub-item or a second-indent sub-item. It links
 * the entry to the line built just before it. Margins and bullet-rectangle sizes follow the chosen
 * indent, and both markers are stripped from Text.
 */
namespace ProFit.Application.GlobalViews.SimulateProducts.DetailView;
public class FeatureText
{
    private int _leftTextMargin;
    private int _leftBulletMargin;
    private int _indentedRectangularHeight;
    private int _indentedRectangularWidth;
    public FeatureText(string text, FeatureText? previousText = null)
    {
        // Without {0} the line is top-level: Parent stays null and all four sizes stay zero, even
        // if {1} is present.
        if (text.Contains("{0}"))
        {
            // This runs before the {1} check, so a line without {1} keeps the first-indent sizes;
            // SetListPropertiesForSecondIndent overwrites them otherwise.
            SetListPropertiesForFirstIndent();
            IsSubItem = true;
            if (previousText != null)
            { 
                if (previousText.IsSubItem)
                {
                    // {1} only counts after another sub-item, which then becomes this line's
                    // parent.
                    if (text.Contains("{1}"))
                    {
                        Parent = previousText;
                        previousText.ContainsSubItems = true;
                        text = text.Replace("{1}", string.Empty);
                        SetListPropertiesForSecondIndent();
                    }
                    else
                    {
                        // The shared parent, not the earlier sibling, holds this line.
                        Parent = previousText.Parent;
                        if (Parent != null) Parent.ContainsSubItems = true;
                    }
                }
                else
                {
                    // A sub-item that follows a top-level line hangs under that line.
                    Parent = previousText;
                    previousText.ContainsSubItems = true;
                }
            }
        }

        // Markers are removed here even when no parent was found, so Text never shows them.
        Text = text.Replace("{0}", string.Empty).Replace("{1}", string.Empty);
    }

    private void SetListPropertiesForSecondIndent()
    {
        _leftTextMargin = 5;
        _leftBulletMargin = 17;
        _indentedRectangularHeight = 4;
        _indentedRectangularWidth = 4;
    }

    private void SetListPropertiesForFirstIndent()
    {
        _leftTextMargin = 3;
        _leftBulletMargin = 3;
        _indentedRectangularHeight = 1;
        _indentedRectangularWidth = 7;
    }
    public bool ContainsSubItems { get; set; }
    public bool IsSubItem { get; private set; }
    public string Text { get; private set; }
    public FeatureText? Parent { get; private set; }
    public int LeftTextMargin => _leftTextMargin;
    public int LeftBulletMargin => _leftBulletMargin;
    public int IndentedRectangularHeight => _indentedRectangularHeight;
    public int IndentedRectangularWidth => _indentedRectangularWidth;
}
