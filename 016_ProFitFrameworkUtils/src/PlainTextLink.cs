namespace ProFit.Framework.Utils
{
	/// <summary>
	/// Possible display options for in-app URLs.
	/// </summary>
	public enum PlainTextLink
	{
		/// <summary>
		/// The raw URL.
		/// </summary>
		RawUrlOnly,

		/// <summary>
		/// [raw URL] - [URL Description]
		/// </summary>
		RawThenDescription,

		/// <summary>
		/// [Link Text] &lt;[URL]&gt; ([URL Description]).
		/// </summary>
		LinkTextThenUrlThenDescription,

		/// <summary>
		/// Markdown formatted hyperlink with a reference name part.
		/// </summary>
		MarkdownReference
	}
}
