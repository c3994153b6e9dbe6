/*
 * Wraps one marketed hearing aid configuration with display strings, plus a receiver type and
 * series sort order that the caller chooses. Display strings come from
 * NGTranslationUtils.GetMelverexString and are kept in three static dictionaries that every
 * instance shares, so each distinct key is looked up only once per process. Clone makes a copy
 * whose receiver type the data provider can then change through the internal setter.
 */
using System.Collections.Generic;
using PRINOZO.TeldeLia.Definition.ProductStructures;
using PRINOZO.TeldeLia.DataAccess;
using ProFit.Framework.Utils;

namespace ProFit.ProductSelection.Data;

public class ProductSelectionConfiguration
{
	/// <summary>
	/// Used only by Clone, which fills every property through its object initializer.
	/// </summary>
	private ProductSelectionConfiguration()
	{

	}

	/// <summary>
	/// Keyed by the raw series, product name and style keys respectively; entries are added here
	/// and never removed.
	/// </summary>
	private static Dictionary<string, string> _seriesStringCache = new Dictionary<string, string>();
	private static Dictionary<string, string> _productStringCache = new Dictionary<string, string>();
	private static Dictionary<string, string> _styleStringCache = new Dictionary<string, string>();

	public ProductSelectionConfiguration(IMarketedHearingAidConfiguration marketedHearingAidConfiguration, RICReceiverType ricReceiverType, int seriesSortOrder)
	{
		MarketedHearingAidConfiguration = marketedHearingAidConfiguration;
                
		if (!_seriesStringCache.ContainsKey(marketedHearingAidConfiguration.MarketedProductSeriesStringKey))
		{
			_seriesStringCache.Add(marketedHearingAidConfiguration.MarketedProductSeriesStringKey,
				NGTranslationUtils.GetMelverexString(marketedHearingAidConfiguration.MarketedProductSeriesStringKey));
		}                
		// The text is always read back from the cache, whether it was just added or already there,
		// so later instances with the same key skip the lookup.
		ProductGroupText = _seriesStringCache[marketedHearingAidConfiguration.MarketedProductSeriesStringKey];

		ProductGroupSortOrder = seriesSortOrder;

		if (!_productStringCache.ContainsKey(marketedHearingAidConfiguration.MarketedProductNameStringKey))
		{
			_productStringCache.Add(marketedHearingAidConfiguration.MarketedProductNameStringKey,
				NGTranslationUtils.GetMelverexString(marketedHearingAidConfiguration.MarketedProductNameStringKey));
		}                
		ProductItemText = _productStringCache[marketedHearingAidConfiguration.MarketedProductNameStringKey];
		ProductItemId = marketedHearingAidConfiguration.MasterMarketingLineId;

		// The raw key is kept next to the looked-up text because the provider collects these raw
		// keys into CustomStyleKeys.
		MarketedStyleUntranslatedKey = marketedHearingAidConfiguration.MarketedStyleStringKey;
		if (!_styleStringCache.ContainsKey(marketedHearingAidConfiguration.MarketedStyleStringKey))
		{
			_styleStringCache.Add(marketedHearingAidConfiguration.MarketedStyleStringKey,
				NGTranslationUtils.GetMelverexString(marketedHearingAidConfiguration.MarketedStyleStringKey));
		}                
		MarketedStyle = _styleStringCache[marketedHearingAidConfiguration.MarketedStyleStringKey];

		RICReceiverType = ricReceiverType;
	}

	public IMarketedHearingAidConfiguration MarketedHearingAidConfiguration { get; private set; }

	public string ProductGroupText { get; private set; }

	public int ProductGroupSortOrder { get; private set; }

	public int ProductItemId { get; private set; }

	public string ProductItemText { get; private set; }

	public string MarketedStyleUntranslatedKey { get; private set; }

	public string MarketedStyle { get; private set; }

	/// <summary>
	/// The internal setter lets the provider turn a clone into a SIRECT_3 variant after
	/// construction.
	/// </summary>
	public RICReceiverType RICReceiverType { get; internal set; }

	/// <summary>
	/// Copies the property values without repeating any lookup; the copy refers to the same
	/// MarketedHearingAidConfiguration object.
	/// </summary>
	public ProductSelectionConfiguration Clone()
	{
		return new ProductSelectionConfiguration
		{
			MarketedHearingAidConfiguration = this.MarketedHearingAidConfiguration,
			ProductGroupText = this.ProductGroupText,
			ProductGroupSortOrder = this.ProductGroupSortOrder,
			ProductItemId = this.ProductItemId,
			ProductItemText = this.ProductItemText,
			MarketedStyleUntranslatedKey = this.MarketedStyleUntranslatedKey,
			MarketedStyle = this.MarketedStyle,
			RICReceiverType = this.RICReceiverType
		};
	}

	public override string ToString()
	{
		// For example, item text X, style Y, receiver RIC and id 42 give "X Y RIC (42)".
		return $"{ProductItemText} {MarketedStyle} {RICReceiverType} ({ProductItemId})";
	}
}
