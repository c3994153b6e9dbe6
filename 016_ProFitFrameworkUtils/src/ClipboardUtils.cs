namespace ProFit.Framework.Utils;

using System.Windows;

public static class ClipboardUtils
{
    /// <summary>
    /// Copies the specified url into the clipboard as HTML and text.
    /// This enables a rich link to be pasted where hyperlinks are supported,
    /// while falling back to plain text where they are not.
    /// </summary>
    /// <param name="includeHtml">If true, also writes rich HTML clipboard data. If false, writes text-only clipboard data.</param>
    public static void CopyRichLink(
        string url,
        string linkText,
        string? description = null,
        string separator = ": ",
        bool includeHtml = true,
        PlainTextLink plainTextMode = PlainTextLink.RawUrlOnly
    )
    {
        // The plain-text form depends on plainTextMode; with url "u", text "T", description "d"
        // and the default separator, the link-text mode gives "T (u): d".
        string plainText;
        switch (plainTextMode)
        {
            case PlainTextLink.RawUrlOnly:
                plainText = url;
                break;
            case PlainTextLink.RawThenDescription:
                // A null, empty or whitespace description drops the separator too, so the text
                // never ends in a dangling ": ".
                plainText = string.IsNullOrWhiteSpace(description)
                    ? url
                    : url + separator + description;
                break;
            case PlainTextLink.LinkTextThenUrlThenDescription:
                plainText = string.IsNullOrWhiteSpace(description)
                    ? linkText + " (" + url + ")"
                    : linkText + " (" + url + ")" + separator + description;
                break;
            case PlainTextLink.MarkdownReference:
                plainText = MarkdownUtils.BuildMarkdownReferenceStyleLink(url, linkText, description);
                break;
            // Any enum value not listed falls back to the bare url, so the plain-text slot is
            // never left unset.
            default:
                plainText = url;
                break;
        }
        var html = HtmlUtils.BuildHtmlHyperlink(url, linkText, description, separator);

        var data = new DataObject();

        // Always set plain text / URL fallback first.
        data.SetData(DataFormats.UnicodeText, plainText);

        // With includeHtml false the HTML is still built but never written, leaving only the
        // Unicode text.
        if (includeHtml)
        {
            // Rich clipboard formats.
            data.SetData(DataFormats.Html, HtmlUtils.BuildCfHtml(html));
            // Stores the unwrapped HTML under the string type's own format, next to the
            // CF_HTML-wrapped copy under the Html format.
            data.SetData(html);
        }

        // copy: true leaves the data available to other applications.
        Clipboard.SetDataObject(data, copy: true);
    }
}
