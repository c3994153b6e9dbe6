namespace ProFit.Framework.Utils;

using System.Globalization;
using System.Text;

public static class HtmlUtils
{
    /// <summary>
    /// Every offset is fixed at eight digits, so the header length does not depend on the values.
    /// That lets the offsets be worked out from a header filled with zeros.
    /// </summary>
    private const string _headerTemplate = "Version:1.0\r\n" +
                                            "StartHTML:{0:00000000}\r\n" +
                                            "EndHTML:{1:00000000}\r\n" +
                                            "StartFragment:{2:00000000}\r\n" +
                                            "EndFragment:{3:00000000}\r\n";

    private const string _htmlStart = "<html><body>\r\n";
    private const string _fragStart = "<!--StartFragment-->";
    private const string _fragEnd = "<!--EndFragment-->";
    private const string _htmlEnd = "\r\n</body></html>";

    /// <summary>
    /// Escapes special HTML characters and wraps the URL in an HTML anchor tag.
    /// </summary>
    /// <param name="url">The URL.</param>
    /// <param name="linkText">The displayed text of the hyperlink.</param>
    /// <returns></returns>
    public static string BuildHtmlHyperlink(string url, string linkText, string? description = null, string separator = ": ")
    {
        string link = $"<a href=\"{EscapeHtmlAttr(url)}\">{EscapeHtml(linkText)}</a>";

        string desc = string.IsNullOrWhiteSpace(description) ? "" : EscapeHtml(separator) + EscapeHtml(description);

        return link + desc;
    }

    /// <summary>
    /// Builds an HTML Format string for the given fragment.
    /// </summary>
    /// <param name="fragment">HTML fragment</param>
    /// <returns>HTML Format string of the given fragment.</returns>
    public static string BuildCfHtml(string fragment)
    {
        // These must equal _htmlStart+_fragStart and _fragEnd+_htmlEnd, because the offsets are
        // computed from their lengths.
        const string headBegin = "<html><body>\r\n<!--StartFragment-->";
        const string headEnd = "<!--EndFragment-->\r\n</body></html>";

        string zeroHeader = string.Format(CultureInfo.InvariantCulture, _headerTemplate, 0, 0, 0, 0);
        int headerLength = zeroHeader.Length;
        int fragmentStart = headerLength + headBegin.Length;
        int fragmentEnd = fragmentStart + Encoding.UTF8.GetByteCount(fragment);
        int htmlEnd = fragmentEnd + headEnd.Length;

        // StartHTML is set to the header length, so the HTML begins right after the header.
        return string.Format(CultureInfo.InvariantCulture, _headerTemplate, headerLength, htmlEnd, fragmentStart, fragmentEnd) + headBegin + fragment + headEnd;
    }

    /// <summary>
    /// Escape ampersands and angle brackets.
    /// </summary>
    /// <param name="s">string to be escaped</param>
    /// <returns>Escaped string</returns>
    private static string EscapeHtml(string s)
    {
        // The ampersand is replaced first so that the entities added after it are not escaped a
        // second time.
        return s.Replace("&", "&amp;").Replace("<", "&lt;").Replace(">", "&gt;");
    }

    /// <summary> Escape ampersands, quotes, and angle brackets</summary>
    /// <param name="s"> string to be escaped</param>
    /// <returns>Escaped string; suitable for HTML attribute values.</returns>
    private static string EscapeHtmlAttr(string s)
    {
        return EscapeHtml(s).Replace("\"", "&quot;");
    }
}
