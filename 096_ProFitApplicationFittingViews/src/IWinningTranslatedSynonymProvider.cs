using ProFit.Framework.Utils;

namespace ProFit.Application.FittingViews
{
	/// <summary>
	/// Gets the winning synonym, translates it with the current language, and transforms it to string
	/// </summary>
	public interface IWinningTranslatedSynonymProvider
	{
		/// <summary>
		/// When normalized is true the string is returned in normalized form.
		/// </summary>
		string GetWinningTranslatedSynonym(Synonyms synonym, bool normalized = false);
	}
}
