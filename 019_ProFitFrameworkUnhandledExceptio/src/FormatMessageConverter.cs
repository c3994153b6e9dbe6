using System.Globalization;
using System.Windows.Data;

namespace ProFit.Framework.UnhandledExceptions;

/// <summary>
/// Converts the frames of a full call stack into a more readable message.
/// </summary>
public class FormatMessageConverter : IMultiValueConverter
{
    /// <summary>
    /// Convert values.
    /// </summary>
    /// <param name="values">[0] The method name or text for displaying, [1] The level of this entry in the overall stack trace.</param>
    /// <returns>The indented, bulleted text.</returns>
    public object Convert(object[] values, System.Type targetType, object parameter, System.Globalization.CultureInfo culture)
    {
        var text = (string)values[0];
        var indentValue = values[1];

        var indents = string.Empty;

        // Each level adds two spaces; for example a level of 3 gives six spaces before the bullet.
        // values[1] must be boxed int or the cast throws.
        for (var i = 0; i < (int)indentValue; i++)
        {
            indents += "  ";
        }

        return indents + "• " + text;
    }

    /// <summary>
    /// Not supported.
    /// </summary>
    public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
    {
        // One-way converter; binding back is not supported.
        throw new NotSupportedException();
    }
}
