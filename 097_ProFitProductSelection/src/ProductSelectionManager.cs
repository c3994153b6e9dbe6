/*
 * Builds and holds the product-selection model for a two-sided fitting: it loads the product
 * groups and their items for one catalog, keeps one ProductSelectionSide per ear, and converts its
 * state to and from a ProductSelectionManagerState. The constructor records its settings, creates
 * both sides, fills the group list from the data provider (plus an extra "ALL" group when enabled)
 * and subscribes to audiogram-change events that refresh the matching side. Each item's feature
 * texts come from an embedded XML resource that is parsed once per instance and filtered by the
 * wireless-accessories flag. Dispose unsubscribes from the events, disposes the provider and both
 * sides, and clears first-read cached data.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Xml;
using System.Xml.Linq;
using Zenrovio.Shared.Framework.MVVM;
using ProductSelectionData = ProFit.ProductSelection.Data.ProductSelectionDataManager;
using System.Resources;
using System.Reflection;
using PRINOZO.TeldeLia.DataAccess;
using PRINOZO.Common.DataAccess;
using ProFit.ProductSelection.Data;
using PRINOZO.Common.Extensions.System;
using System.Globalization;
using ProFit.Framework.Utils;
using ProFit.Framework.Components.Xml;
using PRINOZO.TeldeLia.Definition.ProductStructures;
using PRINOZO.Common.Definition.FirmwareStructures;
using ProFit.Framework.Components;
using ProFit.Framework.Configuration;
using PRINOZO.Common.ComponentFramework.Data;

namespace ProFit.ProductSelection
{
	public class ProductSelectionManager : BaseNotifyPropertyChanged, IDisposable
	{
		#region Instance Variables (18)

		internal const string ALL_BUTTON_TEXT = "ALL";

		/// <summary>
		/// Catalog whose groups and items are loaded; DeserializeInto reloads everything when a
		/// state carries a different ID.
		/// </summary>
		internal int m_catalogID;

		internal bool m_onlyShowStockItems;

		private ProductGroups m_productGroups;

		private readonly RepositoryContainer _repositoryContainer;

		/// <summary>
		/// Static, so shared by every instance; while null, the ALL-group decision falls back to
		/// the ShowAllButtonInProductSelection app setting.
		/// </summary>
		private static bool? m_overrideShowingALLButton = null;

		/// <summary>
		/// Parsed feature-text map, loaded on the first lookup and reused for this instance's later
		/// lookups.
		/// </summary>
		private XDocument _doc;

		private ProductGroup _selectedProductGroupRight;

		private ProductGroup _selectedProductGroupLeft;

		#endregion Instance Variables

		#region Constructors and Initializers (5/5) - HIGH

		public ProductSelectionManager(RepositoryContainer repositoryContainer, int catalogID, IAudiogramChangedProvider audiogramChangedProvider, bool onlyShowStockItems, bool showWirelessFeatures)
		{
			_repositoryContainer = repositoryContainer.ThrowIfNull("repositoryContainer");
			// Set before CreateProductList because loading items already filters feature texts by
			// this flag.
			ShowWirelessAccessories = showWirelessFeatures;
			CreateProductList(catalogID, audiogramChangedProvider, onlyShowStockItems);
		}

		#endregion Constructors and Initializers

		#region Public Properties (6/6) - HIGH

		public ProductGroups ProductGroups
		{
			get { return m_productGroups; }
		}

		public IPair<ProductSelectionSide> Selections { private set; get; }
		internal IAudiogramChangedProvider AudiogramChangedProvider { private set; get; }
		/// <summary>
		/// Both sides exist before groups load and the events are hooked last, so the audiogram
		/// handlers always find Selections set.
		/// </summary>
		private void CreateProductList(int catalogID, IAudiogramChangedProvider audiogramChangedProvider, bool onlyShowStockItems)
		{
			m_catalogID = catalogID;
			AudiogramChangedProvider = audiogramChangedProvider;
			m_onlyShowStockItems = onlyShowStockItems;
			m_productGroups = new ProductGroups();

			Selections = new Pair<ProductSelectionSide>(
				new ProductSelectionSide(this, Side.Left, _repositoryContainer),
				new ProductSelectionSide(this, Side.Right, _repositoryContainer)
				);

			LoadProductGroupsAndItems();

			// Each ear's audiogram change refreshes only that side's matrix list; PerformDispose
			// removes both subscriptions.
			AudiogramChangedProvider.LeftAudiogramChanged += new EventHandler(AudiogramOrTargetPrefsChangedProvider_LeftAudiogramChanged);
			AudiogramChangedProvider.RightAudiogramChanged += new EventHandler(AudiogramOrTargetPrefsChangedProvider_RightAudiogramChanged);
		}

		/// <summary>
		/// Extract state information from the selection manager for use in creating a new selection manager with the same state.
		/// </summary>
		public void Serialize(Side side, ProductSelectionManagerState state, Side crosTransmitterSide)
		{
			state.CatalogID = m_catalogID;
			// Convert runs the lambda once per side and returns a pair of strings; a side with no
			// selected instrument yields null.
			state.SideSerializations = Selections.Convert(selectionSide =>
			{
				// Example: crosTransmitterSide Left tags Left as CrosTransmitter and Right as
				// CrosReceiver, while Side.None tags both as NormalReceiver.
				selectionSide.CrosDeviceType = (crosTransmitterSide == Side.None) ? CrosDeviceType.NormalReceiver : (crosTransmitterSide == selectionSide.Side) ? CrosDeviceType.CrosTransmitter : CrosDeviceType.CrosReceiver;
				string xml = GetSerializationOfSideAsString(selectionSide, crosTransmitterSide);
				// The CROS tag is reset after writing, so it lives on the side only while it is
				// being serialized.
				selectionSide.CrosDeviceType = null;
				return xml;
			});
		}

		/// <summary>
		/// Writes the side through XmlTextSerializer into an invariant-culture string; the null
		/// return for a side without an instrument is what DeserializeSide later treats as leave
		/// cleared.
		/// </summary>
		private static string GetSerializationOfSideAsString(ProductSelectionSide selectionSide, Side crosTransmitterSide)
		{
			if (!selectionSide.HasSelectedInstrument) return null;

			using (var stringWriter = new StringWriter(CultureInfo.InvariantCulture))
			using (var xmlWriter = new XmlTextWriter(stringWriter))
			{
				XmlTextSerializer.Serialize(selectionSide, xmlWriter);
				stringWriter.Flush();

				return stringWriter.ToString();
			}
		}
		/// <summary>
		/// Get the catalog ID.
		/// </summary>
		public int CatalogID
		{
			get { return m_catalogID; }
		}
		/// <summary>
		/// Populate this instance's state with the data stored in a state object.
		/// </summary>
		public void DeserializeInto(ProductSelectionManagerState state)
		{
			if (state == null) throw new NullReferenceException("The state parameter cannot be null.");

			// We need to be sure that we have the correct Product Groups and Items loaded; if the desired catalog ID
			// differs from our cached catalog ID then we need to reload them.
			if (m_catalogID != state.CatalogID)
			{
				m_catalogID = state.CatalogID;
				// The reload also points both selected groups back at the first group.
				LoadProductGroupsAndItems();
			}
			// Now clear our selection to get us ready to deserialize the new selection into it. Be sure NOT to update
			// the derived components while doing so or we may be bouncing back and forth between so-called "valid"
			// selections, where at the end we're going to have a bogus selection that will cause an exception when we try to
			// use it later during the "finishing" code path.
			Selections.ForEach(side => { side.ClearSelection(false); });
			// Now load the new instruments.
			state.SideSerializations.ForEachSide((serialization, side) => DeserializeSide(Selections[side], serialization));
		}

		/// <summary>
		/// Expects the string produced by GetSerializationOfSideAsString for the same side.
		/// </summary>
		private static void DeserializeSide(ProductSelectionSide side, string xmlSerialization)
		{
			// A side stored with no selected instrument stays cleared.
			if (xmlSerialization == null) return;

			using (var stringReader = new StringReader(xmlSerialization))
			using (var xmlReader = new XmlTextReader(stringReader))
			{
				// DTDs are rejected, so the stored string cannot bring in document type
				// definitions.
				xmlReader.DtdProcessing = DtdProcessing.Prohibit;
				// The reader starts before any node; Read moves it onto the first node before the
				// side parses its own XML.
				xmlReader.Read();
				side.ReadXml(xmlReader);
			}
		}

		#endregion Public Properties


		#region Loading product groups and items

		/// <summary>
		/// Clearing first makes a reload replace the list instead of appending to it; the standard
		/// groups always come before the optional ALL group.
		/// </summary>
		private void LoadProductGroupsAndItems()
		{
			m_productGroups.Clear();
			LoadProductButtons_Standard();
			if (DetermineIfWeShouldShowALLButton())
			{
				LoadProductButtons_All();
			}
		}

		/// <summary>
		/// Only the text true, ignoring case and surrounding spaces, enables the group: " TRUE "
		/// gives true, while "yes" or a missing setting gives false.
		/// </summary>
		private bool DetermineIfWeShouldShowALLButton()
		{
			if (m_overrideShowingALLButton == null)
			{
				var settingValue = AppConfigSettings.GetAppSettingFromAnywhere("ShowAllButtonInProductSelection");
				return ( (settingValue != null) && ( settingValue.ToLowerInvariant().Trim() == "true"));
			}
			return (bool)m_overrideShowingALLButton;
		}

		private void LoadProductButtons_Standard()
		{
			List<int> listOfFirstReadGroupIds = FirstReadTracker.GetListOfFirstReadGroupIdsReadByThisMachine();
			// Passing false asks for the standard groupings; LoadProductButtons_All passes true
			// for the same catalog.
			IReadOnlyList<ProductSelectionConfiguration> configArray = ProductSelectionDataManager.Common.DataProvider.GetInitialConfigurationGroupings(m_catalogID, false, listOfFirstReadGroupIds);
			foreach (ProductSelectionConfiguration config in configArray)
			{
				string groupText = config.ProductGroupText;
				int itemID = config.ProductItemId;

				// Rows are grouped by display text: the first row with a new text creates a group
				// and later rows with that text join it, so group order follows first appearance.
				ProductGroup group = m_productGroups.FirstOrDefault(g => (g.Text == groupText));
				if (group == null)
				{
					group = CreateProductGroupFromConfig(config);
					m_productGroups.Add(group);
				}

				AddItemToGroupButton(group.ProductItems, itemID, config, false);
			}
			Debug.Assert(m_productGroups.Count > 0);
			// With no rows the selected groups stay as they were; otherwise both sides start on
			// the first group, raising change events when it differs from the current one.
			if ( m_productGroups.Count != 0 )
			{
				SelectedProductGroupLeft = m_productGroups[0];
				SelectedProductGroupRight = m_productGroups[0];
			}
		}

		/// <summary>
		/// Returns true only for group ID 82 or item ID 264.
		/// </summary>
		public static bool SkipThisRowIfSpecialCase(int groupID, int itemID, int styleID = 0, bool isForAllButton = false, string styleKey = null, int circuitFeaturePackageID = 0)
		{
			// The below are keeping this outer-layer of product selection from displaying ProfMenu UI circuits
			if (groupID == 82)
			{
				return (true);
			}
			if (264 == itemID)
			{
				return (true);
			}
			// The above are keeping this outer-layer of product selection from displaying ProfMenu UI circuits
			return (false);
		}

		private ProductGroup CreateProductGroupFromConfig(ProductSelectionConfiguration config)
		{
			// The group reports selection changes through OnProductGroupChanged, which raises the
			// matching side's event.
			return new ProductGroup { Text = config.ProductGroupText, SelectionChanged = OnProductGroupChanged };
		}

		private void LoadProductButtons_All()
		{
			// Create the "All" button
			var group = new ProductGroup { Text = ALL_BUTTON_TEXT, SelectionChanged = OnProductGroupChanged };
			m_productGroups.Add(group);

			List<int> listOfFirstReadGroupIds = FirstReadTracker.GetListOfFirstReadGroupIdsReadByThisMachine();
			IReadOnlyList<ProductSelectionConfiguration> configArray = ProductSelectionDataManager.Common.DataProvider.GetInitialConfigurationGroupings(m_catalogID, true, listOfFirstReadGroupIds);
			foreach (ProductSelectionConfiguration config in configArray)
			{
				int itemID = config.ProductItemId;

				// Every row goes into the single ALL group with a negated ID, keeping its IDs
				// distinct from the same items in standard groups; item 12 becomes -12 here.
				AddItemToGroupButton(group.ProductItems, itemID, config, true);
			}
		}


		/// <summary>
		/// Features are looked up with the positive ID before negation, so an ALL-group item shows
		/// the same features as its standard entry: itemID 12 with useNegativeItemID looks up 12,
		/// then adds -12 unless -12 is already present.
		/// </summary>
		private void AddItemToGroupButton(ProductItems productItems, int itemID, ProductSelectionConfiguration config, bool useNegativeItemID)
		{
			int negator = 1;
			if (useNegativeItemID) negator = -1;

			List<string> featureStrings = LookupFeatureStringsForGroupItem(itemID);

			itemID *= negator;
			// Only the first row for an ID is kept; later duplicates are dropped, including their
			// text.
			if (!productItems.Any(pi => (pi.ID == itemID)))
			{
				var product = new ProductItem(itemID, config.ProductItemText, featureStrings.ToArray(), productItems.OnProductSelected);
				productItems.Add(product);
			}
		}

		#endregion

		#region Finding product features and descriptions

		/// <summary>
		/// Finds the ItemKey whose Id attribute equals the item ID, takes its parent as the feature
		/// set, and turns each BalloonText ResourceKey into a display string; an unmatched ID
		/// returns an empty list.
		/// </summary>
		private List<string> LookupFeatureStringsForGroupItem(int itemID)
		{
			// special code for the merged catalog
			if ( m_catalogID == 777)
			{
				// In catalog 777 the lookup ID is offset, so item 5 is searched as 1000000005, and
				// the offset ID is also passed to the filter and the remap.
				itemID = itemID + 1000000000;
			}
			XElement featureSet;
			if (_doc == null)
			{
				// lazy initialize once per runtime instance....
				using (Stream stream = this.GetType().Assembly.GetManifestResourceStream("ProFit.ProductSelection.ProductBalloonTextMap.xml"))
				{
					_doc = XDocument.Load(stream);
				}
			}

			// The ID is compared as invariant-culture text with the attribute value.
			featureSet = _doc.Descendants("ItemKey").FirstOrDefault(e => e.Attribute("Id").Value == itemID.ToString(CultureInfo.InvariantCulture))?.Parent;
			var features = new List<string>();
			if (featureSet != null)
			{
				int featureNumber = 0;
				foreach (var balloonElement in featureSet.Elements("BalloonText"))
				{
					// featureNumber is the 1-based position among the BalloonText siblings, and
					// filtered entries are counted too.
					featureNumber++;
					string key = (string)balloonElement.Attribute("ResourceKey");
					bool shouldFilter = ShouldFilterProductFeature(key, itemID, featureNumber);
					if (!shouldFilter)
					{
						key = RemapFeatureStringIfNeeded(key, itemID);
						string melverexString = NGTranslationUtils.GetMelverexString(key);
						// Keys with no translation are dropped instead of being shown as blank
						// lines.
						if (!string.IsNullOrEmpty(melverexString))
							features.Add(melverexString);
					}
				}
			}
			return features;
		}

		/// <summary>
		/// Returns the key as given.
		/// </summary>
		private string RemapFeatureStringIfNeeded(string key, int itemID)
		{
			return key;
		}

		private bool ShouldFilterProductFeature(string featureText, int itemID, int featureNumber)
		{
			// Features are filtered only while ShowWirelessAccessories is false, and then only the
			// wireless-accessory keys.
			if (!m_showWirelessAccessories)
			{
				if (FeatureIsAWirelessAccessoriesDescription(featureText))
				{
					return true;
				}
			}
			return false;
		}

		private static bool FeatureIsAWirelessAccessoriesDescription(string featureName)
		{
			// NOTE: this doesn't take into account whether the product itself (level) has wireless capabilities.
			// It just filters based on whether the user has selected to include wireless accessories
			// (via the wireless settings view)...
			if (featureName ==  "BalloonText_WF_Indented_IntelligentMediaMobility" 
				|| featureName == "BalloonText_WF_Indented_WirelessConnectivityAllMedia" 
				|| featureName == "BalloonText_WF_Indented_WirelessConnectivityAllMedia2" 
				|| featureName == "BalloonText_WF_Indented_WirelessConnectivitySurfLinkMobileOnly" 
				|| featureName == "BalloonText_WF_Indented_WirelessConnectivitySurfLinkRemoteMicOnly" )
			{
				return (true);
			}
			return (false);
		}
		#endregion

		#region SelectedProductGroup/ProductGroupChangedEvent

		public ProductGroup SelectedProductGroupRight
		{
			get { return _selectedProductGroupRight; }
			set
			{
				// SetProperty returns true only when the value actually changes, so assigning the
				// same group raises no event.
				if (SetProperty(ref _selectedProductGroupRight, value))
					OnProductGroupChanged(FittingSide.Right);
			}
		}
		public ProductGroup SelectedProductGroupLeft
		{
			get { return _selectedProductGroupLeft; }
			set
			{
				if (SetProperty(ref _selectedProductGroupLeft, value))
					OnProductGroupChanged(FittingSide.Left);
			}
		}

		public event EventHandler SelectedProductLeftChanged;
		public event EventHandler SelectedProductRightChanged;

		/// <summary>
		/// Raises only the event for the given side, with null event args.
		/// </summary>
		private void OnProductGroupChanged(FittingSide side)
		{
			if (side == FittingSide.Left)
			{
				if ( SelectedProductLeftChanged!= null )
				{
					SelectedProductLeftChanged(this, null);
				}
			}
			if (side == FittingSide.Right)
			{
				if (SelectedProductRightChanged!= null )
					SelectedProductRightChanged(this, null);
			}
		}

		#endregion

		private bool m_showWirelessAccessories = true;
		/// <summary>
		/// The setter just stores the flag, so it affects only feature lists built after the
		/// change.
		/// </summary>
		public bool ShowWirelessAccessories
		{
			get { return m_showWirelessAccessories; }
			set
			{
				m_showWirelessAccessories = value;
			}
		}

		#region Orchestra Event Handlers (2)

		private void AudiogramOrTargetPrefsChangedProvider_LeftAudiogramChanged(object sender, EventArgs e)
		{
			Selections.Left.RefreshMatrixListDueToTargetChange();
		}

		private void AudiogramOrTargetPrefsChangedProvider_RightAudiogramChanged(object sender, EventArgs e)
		{
			Selections.Right.RefreshMatrixListDueToTargetChange();
		}

		#endregion Orchestra Event Handlers

		#region Implementation of IDisposable

		private bool _disposing, _disposed;

		/// <summary>
		/// The flags make every call after the first return at once.
		/// </summary>
		public void Dispose()
		{
			if (_disposing || _disposed) return;
			_disposing = true;
			PerformDispose();
		}

		private void PerformDispose()
		{
			if (AudiogramChangedProvider != null)
			{
				// Removing a new delegate for the same method detaches the handler added in
				// CreateProductList, because delegates compare by target and method.
				AudiogramChangedProvider.LeftAudiogramChanged -= new EventHandler(AudiogramOrTargetPrefsChangedProvider_LeftAudiogramChanged);
				AudiogramChangedProvider.RightAudiogramChanged -= new EventHandler(AudiogramOrTargetPrefsChangedProvider_RightAudiogramChanged);
				// The manager disposes the provider passed to its constructor, so callers must not
				// use that provider afterwards.
				AudiogramChangedProvider.Dispose();
				AudiogramChangedProvider = null;
			}

			
			if (m_productGroups != null)
			{
				m_productGroups.Clear();
				m_productGroups = null;
			}
			if (Selections != null)
			{
				foreach (var side in Selections) side.Dispose();
				Selections = null;
			}
			FirstReadTracker.ClearCachedData();
			_disposed = true;
		}

		#endregion Implementation of IDisposable

	}
}
