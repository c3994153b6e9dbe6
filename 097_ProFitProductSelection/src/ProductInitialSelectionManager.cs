/*
 * Loads the product list for one catalog, builds the filter sections that narrow it, and keeps a
 * per-user favorites list on disk. The constructor must load MainTable first, because the
 * product-series section is built from its group texts; then it builds sections and reads
 * favorites. Filter items call back into OnFilterChanged or OnFavoritesChanged, which raise a
 * change for VisibleProducts. Its getter narrows MainTable by OR-ing active items inside a section
 * and AND-ing across sections, or by favorites alone, and also probes each inactive item on cloned
 * sections to flag items that would leave no products. Dispose and ResetFilters detach the item
 * callbacks.
 */
using Zenrovio.Shared.Framework.MVVM;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Windows.Media;
using PRINOZO.Common.ComponentFramework.Data;
using ProFit.Framework.Components;
using ProFit.Framework.Configuration;
using ProFit.ProductSelection.Data;
using ProFitStringEnums;
using PRINOZO.TeldeLia.Definition.ProductStructures;

namespace ProFit.ProductSelection
{
    public class ProductInitialSelectionManager : BaseNotifyPropertyChanged, IDisposable
    {
        /// <summary>
        /// Section and item IDs that FilterProductsBasedOnSections and
        /// GenerateLinqExpressionForFilterItem compare against; item 4 sits in section 1, and
        /// section 6 (battery) is a different thing from item 6, whose predicate is the wireless
        /// complement of item 5.
        /// </summary>
        const int STYLE_SECTION_FILTER_ID = 1;
        const int CUSTOM_STYLE_FILTER_ID = 4;
        const int BATTERY_SECTION_FILTER_ID = 6;

        private int _catalogID;
        private bool _isDisposed;
        private ObservableCollection<FilterSection> _filterSections = new ObservableCollection<FilterSection>();

        /// <summary>
        /// Static, so every instance reads and writes the same file; it is read once per
        /// construction and rewritten whole on every add or remove.
        /// </summary>
        private static readonly string _filename = Path.Combine(AppPathManager.LocalApplicationDataDirectory, "FavoriteDevices.inspire");
        /// <summary>
        /// Item1 is matched against ProductItemId and Item2 against MarketedStyleUntranslatedKey;
        /// nothing prevents the same pair being stored twice.
        /// </summary>
        private List<Tuple<int, string>> Favorites = new List<Tuple<int, string>>();

		public ProductInitialSelectionManager(int catalogID)
        {
            _catalogID = catalogID;

            // Must run before CreateFilterSections, since CreateSection_ProductSeries enumerates
            // MainTable and would fail on a null table.
            GetMasterListOfProducts();

            CreateFilterSections();

            // Appends to Favorites, so it relies on the list starting empty, which holds only at
            // construction.
            ReadFavoritesFromFile();
        }

        /// <summary>
        /// Updated only as a side effect of reading VisibleProducts, so it is stale until that
        /// getter runs after a filter change.
        /// </summary>
        public int VisibleProductCount { get; private set; }

        public IReadOnlyList<ProductSelectionConfiguration> MainTable { get; private set; }

        /// <summary>
        /// Reading this property writes ProductsWouldRemainAfterFiltering on the original filter
        /// items and VisibleProductCount, so it is not a pure getter.
        /// </summary>
        public IEnumerable<ProductSelectionConfiguration> VisibleProducts
        {
            get
            {
                if (!IsFavoritesChecked())
                {
                    // Probing works on copies so the temporary toggles below never change the
                    // user's selections; the copies are built without OnFilterChanged, so toggling
                    // them calls none of this class's handlers.
                    var clonedSections = CloneSections();

                    foreach (var section in clonedSections)
                    {
                        if (section.IsFavorites) // no filtering available in this section
                            continue;

                        foreach (var item in section.FilterItems)
                        {
                            // Items already active are simply marked as leaving results, without
                            // running a probe.
                            if (item.FilterActive)
                            {
                                // hiding products is disabled
                                item.ProductsWouldRemainAfterFiltering = true;
                            }
                            else
                            {
                                // Makes the probed item the only active one in its own section
                                // while every other section keeps its state; e.g. with tier 36
                                // active, probing 35 asks whether tier 35 alone, combined with the
                                // current choices elsewhere, still matches any product.
                                foreach (var innerItem in section.FilterItems)
                                    innerItem.FilterActive = false;

                                item.FilterActive = true;

                                item.ProductsWouldRemainAfterFiltering = FilterProductsBasedOnSections(clonedSections).Count > 0;

                                // Clearing only this item would leave the rest of the section
                                // cleared by the loop above, so the next item's probe would see
                                // the wrong state; copying back from the source puts the real
                                // choices back first.
                                item.FilterActive = false;

                                // Restore the filter items of this section from their source items
                                foreach (var innerItem in section.FilterItems)
                                    innerItem.FilterActive = innerItem.CloneSourceItem.FilterActive;
                            }

                            // this is used by visuals to hide filters which don't produce results
                            item.CloneSourceItem.ProductsWouldRemainAfterFiltering = item.ProductsWouldRemainAfterFiltering;
                        }
                    }
                }

                // Runs on the original sections, not the clones, and skips the favorites section,
                // whose single item has no predicate case of its own.
                IReadOnlyList<ProductSelectionConfiguration> visibleProducts = FilterProductsBasedOnSections(FilterSections.Where(s => !s.IsFavorites));

                // favorites
                if (IsFavoritesChecked())
                {
                    // Don't allow any other filtering if Favorites is chosen
                    visibleProducts = MainTable.Where((c) => Favorites.Any(// NOTE: CAN'T USE MARKETED CATALOG ID as some products carry over to next catalog...
                                                                           fav => fav.Item1 == c.ProductItemId && fav.Item2 == c.MarketedStyleUntranslatedKey)).ToList();
                }

                // Count() on the materialised list; when favorites is checked this is the number
                // of favorite matches, ignoring all other filters.
                VisibleProductCount = visibleProducts.Count();

                return visibleProducts;
            }
        }

        #region [BEGIN] Filter Support
        
        public ObservableCollection<FilterSection> FilterSections
        {
            get { return _filterSections; }
            private set { SetProperty(ref _filterSections, value); }
        }

        /// <summary>
        /// Rebuilds every section in its default state, so the first style item is active again,
        /// favorites is unchecked and all sections are re-enabled; the stored Favorites list is not
        /// touched.
        /// </summary>
        public void ResetFilters()
        {
            foreach (var filterItem in this.FilterSections.SelectMany(f => f.FilterItems))
                filterItem.OnFilterChanged = null; // sections are about to be cleared

            // Callbacks were detached just above so the discarded items cannot call back into this
            // manager.
            FilterSections.Clear();

            CreateFilterSections();

            OnPropertyChanged(nameof(FilterSections));
            // Both notifications are needed: the UI must rebind the new sections and recompute the
            // product list from their default state.
            OnPropertyChanged(nameof(VisibleProducts));
        }
        #endregion [END] Filter Support

        /// <summary>
        /// Does not check for an existing pair, so adding twice stores two entries and IsFavorite
        /// stays true until both are removed.
        /// </summary>
        public void AddFavorite(int masterProductLineId, string styleKey)
        {
            Favorites.Add(new Tuple<int, string>(masterProductLineId, styleKey));
            WriteFavoritesToFile();
        }

        public void RemoveFavorite(int masterProductLineId, string styleKey)
        {
            // When no pair matches, FirstOrDefault gives null and Remove removes nothing; with
            // duplicates only the first is removed. The file is rewritten either way.
            Favorites.Remove(Favorites.FirstOrDefault(f => f.Item1 == masterProductLineId && f.Item2 == styleKey));
            WriteFavoritesToFile();
        }

        private void WriteFavoritesToFile()
        {
            // Each favorite becomes two lines, the ID in invariant culture then the style key,
            // matching the pairwise reading in ReadFavoritesFromFile.
            string contents = "";

            foreach (var favorite in Favorites)
            {
                contents = contents + favorite.Item1.ToString(CultureInfo.InvariantCulture) + Environment.NewLine
                                    + favorite.Item2.ToString(CultureInfo.InvariantCulture) + Environment.NewLine;
            }

            StreamWriter writer = null;
            try
            {
                // CreateText overwrites any existing file, so the file always mirrors the
                // in-memory list exactly.
                writer = File.CreateText(_filename);
                // WriteLine adds one more newline after contents, so the file ends in an empty
                // line; e.g. two favorites read back as five lines, the last one empty, which the
                // reader's loop bound skips.
                writer.WriteLine(contents);
            }
            catch (Exception)
            {
                // favorites are not critical, ignore write failures
            }

            // Closing outside the try also covers the case where CreateText succeeded but
            // WriteLine threw; when CreateText fails, writer stays null and nothing is closed.
            if (writer != null)
                writer.Close();
        }

        private void ReadFavoritesFromFile()
        {
            string[] lines = null;
            try
            {
                // A missing file leaves lines null, so a first run starts with no favorites.
                if (File.Exists(_filename))
                    lines = File.ReadAllLines(_filename);
            }
            catch (Exception)
            {
                // favorites are not critical, ignore read failures
            }

            if (lines != null)
            {
                // each favorite is stored as two lines: product line ID, then style key
                for (int i = 0; i < lines.Length - 1; i += 2)
                {
                    try
                    {
                        // A line that is not an integer skips only this pair; the index still
                        // moves by two, so the following pairs stay aligned. A trailing unpaired
                        // line, such as the empty last line the writer produces, is never read
                        // because the loop needs i + 1 to exist.
                        var favorite = new Tuple<int, string>(int.Parse(lines[i], CultureInfo.InvariantCulture), lines[i + 1]);
                        Favorites.Add(favorite);
                    }
                    catch
                    {
                        // skip malformed entries
                    }
                }
            }
        }

        private void GetMasterListOfProducts()
        {
            // The first-read group IDs recorded for this machine are passed straight to the data
            // provider along with the catalog ID.
            var firstReadGroupIdsReadByThisMachine = FirstReadTracker.GetListOfFirstReadGroupIdsReadByThisMachine();

            MainTable = ProductSelectionDataManager.Common.DataProvider.GetInitialConfigurationGroupings(_catalogID, false, firstReadGroupIdsReadByThisMachine);
        }

        /// <summary>
        /// Copies every section and item, keeping FilterActive, and points each copied item back to
        /// its original through CloneSourceItem so the probe results in VisibleProducts can be
        /// written back and the original states restored.
        /// </summary>
        private ObservableCollection<FilterSection> CloneSections()
        {
            var filteringClonedSections = new ObservableCollection<FilterSection>();

            foreach (var filteringOriginSection in FilterSections)
            {
                var newSection = new FilterSection
                {
                    IsFavorites = filteringOriginSection.IsFavorites,
                    ID = filteringOriginSection.ID,
                    IsEnabled = filteringOriginSection.IsEnabled,
                    SectionStyle = filteringOriginSection.SectionStyle,
                    Text = filteringOriginSection.Text,
                };

                foreach (var filteringOriginItem in filteringOriginSection.FilterItems)
                {
                    var newItem = new FilterItem
                    {
                        FilterActive = filteringOriginItem.FilterActive,
                        CloneSourceItem = filteringOriginItem, // <- base original for this clone (references source)
                        ID = filteringOriginItem.ID,
                        Section = newSection,
                        Text = filteringOriginItem.Text,
                        ToolTipText = filteringOriginItem.ToolTipText,
                        ThisIsAProductGroup = filteringOriginItem.ThisIsAProductGroup
                    };

                    newSection.FilterItems.Add(newItem);
                }

                filteringClonedSections.Add(newSection);
            }

            return filteringClonedSections;
        }

        /// <summary>
        /// AND across sections, OR inside a section: e.g. tiers 36 and 35 active plus style item 17
        /// active keeps products that are (Flagship or HighEnd) and have style value 4 or 301.
        /// Sections with nothing active either add no condition or, when the section reports it
        /// would remain, add the OR of its ID-bearing items.
        /// </summary>
        private IReadOnlyList<ProductSelectionConfiguration> FilterProductsBasedOnSections(IEnumerable<FilterSection> sectionCollectionToUse)
        {
            var styleSection = sectionCollectionToUse.Where(x => x.ID == STYLE_SECTION_FILTER_ID).FirstOrDefault();
            // False when the style section, its custom item, or the item's activation is missing,
            // so the battery section is then handled like any other.
            bool showCustomStyles = styleSection?.FilterItems.Where(y => y.ID == CUSTOM_STYLE_FILTER_ID).FirstOrDefault()?.FilterActive ?? false;

            // A lazy query; each section adds a Where and nothing runs until ToList at the end.
            var results = MainTable.Select(c => c);
            
            foreach (var section in sectionCollectionToUse)
            {
                // Stays null when the section contributes no condition, and then the section
                // filters nothing.
                System.Linq.Expressions.Expression<Func<ProductSelectionConfiguration, bool>> combinedSection = null;

                // Each call compiles the current predicate and the new one and wraps them as c =>
                // previous(c) || addition(c), so two active items give a two-way OR and a third
                // nests one level deeper.
                void CombineExpression(System.Linq.Expressions.Expression<Func<ProductSelectionConfiguration, bool>> predicate)
                {
                    if (combinedSection == null)
                    {
                        combinedSection = predicate;
                    }
                    else
                    {
                        var previous = combinedSection.Compile();
                        var addition = predicate.Compile();
                        var param = System.Linq.Expressions.Expression.Parameter(typeof(ProductSelectionConfiguration), "c");

                        combinedSection = System.Linq.Expressions.Expression.Lambda<Func<ProductSelectionConfiguration, bool>>(
                            System.Linq.Expressions.Expression.OrElse(
                                System.Linq.Expressions.Expression.Invoke(System.Linq.Expressions.Expression.Constant(previous), param),
                                System.Linq.Expressions.Expression.Invoke(System.Linq.Expressions.Expression.Constant(addition), param)
                            ), param
                        );
                    }
                }

                // Any active item means only the active items count; inactive siblings add
                // nothing.
                if (section.FilterItems.Any(i => i.FilterActive))
                {
                    // Active items within a section are combined with "or"
                    foreach (var item in section.FilterItems.Where(i => i.FilterActive))
                    {
                        var expr = GenerateLinqExpressionForFilterItem(item);
                        CombineExpression(expr);
                    }
                }
                else
                {
                    // The battery section is not applied while custom styles are shown
                    if(section.ID == BATTERY_SECTION_FILTER_ID && showCustomStyles)
                        continue;

                    // The SectionWouldRemainAfterFiltering property decides whether an untouched
                    // section still restricts the list.
                    if (section.SectionWouldRemainAfterFiltering)
                    {
                        // Product-group items have ID 0 and are left out here; clone items always
                        // carry a CloneSourceItem, so on cloned sections this branch adds no
                        // condition, while items built by CreateOneFilterItem set none and are
                        // included.
                        var children = section.FilterItems.Where(fitem => fitem.ID != 0 && fitem.CloneSourceItem == null);

                        foreach (var item in children)
                        {
                            var expr = GenerateLinqExpressionForFilterItem(item);
                            CombineExpression(expr);
                        }
                    }
                }

                if (combinedSection != null)
                {
                    var filter = combinedSection.Compile();
                    // filter is a new local on each pass, so each deferred Where keeps its own
                    // section's predicate.
                    results = results.Where(filter);
                }
            }

            // Materialising once means the caller's Count and enumeration do not re-run every
            // predicate.
            var resultList = results.ToList(); // Cache results

            return resultList;
        }

        /// <summary>
        /// Product-group items match on their Text; every other item is chosen by its ID, and an ID
        /// without a case throws, so each ID passed to CreateOneFilterItem needs a case here, as
        /// all current ones have.
        /// </summary>
        private System.Linq.Expressions.Expression<Func<ProductSelectionConfiguration, bool>> GenerateLinqExpressionForFilterItem(FilterItem item)
        {
            if (item.ThisIsAProductGroup)
            {
                // The lambda captures the item, so it compares against item.Text as it is when the
                // filter runs.
                return c => c.ProductGroupText == item.Text;
            }

            switch (item.ID)
            {
                case 2:
                    return c => c.MarketedHearingAidConfiguration.ShellCode == ShellCode.RIC;
                case 3:
                    return c => c.MarketedHearingAidConfiguration.ShellCode == ShellCode.BTE;
                case CUSTOM_STYLE_FILTER_ID:
                    return c => c.MarketedHearingAidConfiguration.ProductType == ProductType.Custom || c.MarketedHearingAidConfiguration.ShellCode == ShellCode.CICStock;
                case 5:
                    return c => c.MarketedHearingAidConfiguration.ConnectivityCapabilities.HasFlag(ConnectivityCapabilities.BluetoothProgrammingFromMobile);
                case 6:
                    return c => !c.MarketedHearingAidConfiguration.ConnectivityCapabilities.HasFlag(ConnectivityCapabilities.BluetoothProgrammingFromMobile);
                case 12:
                    // Style value 4 is split by mobile Bluetooth programming: without it the
                    // product falls under item 12, with it under item 13; items 12 to 15 all
                    // exclude rechargeable products, which item 37 matches instead.
                    return c => ((int)c.MarketedHearingAidConfiguration.Style == 34 ||
                                 (int)c.MarketedHearingAidConfiguration.Style == 8 ||
                                 (int)c.MarketedHearingAidConfiguration.Style == 301 ||
                                 ((int)c.MarketedHearingAidConfiguration.Style == 4 &&
                                  !c.MarketedHearingAidConfiguration.ConnectivityCapabilities.HasFlag(ConnectivityCapabilities.BluetoothProgrammingFromMobile))) &&
                                !c.MarketedHearingAidConfiguration.IsRechargeable;
                case 13:
                    return c => ((int)c.MarketedHearingAidConfiguration.Style == 35 ||
                                 (int)c.MarketedHearingAidConfiguration.Style == 14 ||
                                 ((int)c.MarketedHearingAidConfiguration.Style == 4 &&
                                  c.MarketedHearingAidConfiguration.ConnectivityCapabilities.HasFlag(ConnectivityCapabilities.BluetoothProgrammingFromMobile))) &&
                                !c.MarketedHearingAidConfiguration.IsRechargeable;
                case 14:
                    return c => ((int)c.MarketedHearingAidConfiguration.Style == 36 || (int)c.MarketedHearingAidConfiguration.Style == 15) &&
                            !c.MarketedHearingAidConfiguration.IsRechargeable;
                case 15:
                    return c => (int)c.MarketedHearingAidConfiguration.Style == 13 &&
                            !c.MarketedHearingAidConfiguration.IsRechargeable;
                case 16:
                    return c => (int)c.MarketedHearingAidConfiguration.Style == 8;
                case 17:
                    return c => (int)c.MarketedHearingAidConfiguration.Style == 4 || (int)c.MarketedHearingAidConfiguration.Style == 301;
                case 18:
                    return c => (int)c.MarketedHearingAidConfiguration.Style == 3;
                case 19:
                    return c => (int)c.MarketedHearingAidConfiguration.Style == 2;
                case 20:
                    return c => (int)c.MarketedHearingAidConfiguration.Style == 7;
                case 21:
                    return c => (int)c.MarketedHearingAidConfiguration.Style == 5;
                case 22:
                    return c => (int)c.MarketedHearingAidConfiguration.Style == 1;
                case 23:
                    return c => c.MarketedHearingAidConfiguration.IsEligibleForCros && c.MarketedHearingAidConfiguration.CatalogId != 777;
                case 31:
                    return c => c.MarketedHearingAidConfiguration.Tier == Tier.Economy;
                case 32:
                    return c => c.MarketedHearingAidConfiguration.Tier == Tier.EntryLevel;
                case 33:
                    return c => c.MarketedHearingAidConfiguration.Tier == Tier.LowEnd;
                case 34:
                    return c => c.MarketedHearingAidConfiguration.Tier == Tier.MidLevel;
                case 35:
                    return c => c.MarketedHearingAidConfiguration.Tier == Tier.HighEnd;
                case 36:
                    return c => c.MarketedHearingAidConfiguration.Tier == Tier.Flagship;
                case 37:
                    return c => c.MarketedHearingAidConfiguration.IsRechargeable;
                case 39:
                    return c => (int)c.MarketedHearingAidConfiguration.Style == 302;
                default:
                    // Reached only for an ID with no case and not flagged as a product group, so a
                    // new filter item ID must be added here too.
                    throw new NotImplementedException($"Code doesn't handle item ID of {item.ID}");
            }
        }

        /// <summary>
        /// Favorites is added first, but IsFavoritesChecked and the filters find it by its
        /// IsFavorites flag, not by position.
        /// </summary>
        private void CreateFilterSections()
        {
            CreateSection_Favorites();
            CreateSection_MajorStyle();
            CreateSection_WirelessType();
            CreateSection_ProductSeries();
            CreateSection_Tier();
            CreateSection_Style();
            CreateSection_Battery();
        }


        /// <summary>
        /// The single favorites item uses OnFavoritesChanged instead of OnFilterChanged, so
        /// toggling it enables or disables the other sections rather than clearing siblings.
        /// </summary>
        private void CreateSection_Favorites()
        {
            FilterSection favorites = new FilterSection();
            favorites.SectionStyle = FilterSectionStyle.VerticalCheckboxes;
            favorites.ID = 0;
            favorites.Text = UITranslator.GetString((ProFitStringKeys)1730130);
            favorites.IsFavorites = true;
            favorites.IsEnabled = true;

            FilterItem favoriteItem = new FilterItem();
            favoriteItem.ID = 0;
            favoriteItem.OnFilterChanged = new Action<FilterItem>(OnFavoritesChanged);
            favoriteItem.FilterActive = false;
            favoriteItem.Section = favorites;
            favoriteItem.Text = UITranslator.GetString((ProFitStringKeys)1730143);
            favorites.FilterItems.Add(favoriteItem);

            FilterSections.Add(favorites);
        }

        /// <summary>
        /// A segmented section behaves as single choice through OnFilterChanged; item 2 starts
        /// active, so a new manager's list is already narrowed by that item's predicate.
        /// </summary>
        private void CreateSection_MajorStyle()
        {
            FilterSection styleIdType = new FilterSection();
            styleIdType.SectionStyle = FilterSectionStyle.SegmentedControl;
            styleIdType.ID = STYLE_SECTION_FILTER_ID;
            styleIdType.Text = UITranslator.GetString((ProFitStringKeys)1730230);
            styleIdType.IsEnabled = true;
            styleIdType.FilterItems.Add(CreateOneFilterItem(styleIdType, 2, true));
            styleIdType.FilterItems.Add(CreateOneFilterItem(styleIdType, 3));
            styleIdType.FilterItems.Add(CreateOneFilterItem(styleIdType, CUSTOM_STYLE_FILTER_ID));
            FilterSections.Add(styleIdType);
        }

        private void CreateSection_WirelessType()
        {
            FilterSection devices = new FilterSection();
            devices.SectionStyle = FilterSectionStyle.VerticalCheckboxes;
            devices.ID = 2;
            devices.Text = UITranslator.GetString((ProFitStringKeys)1730231);
            devices.IsEnabled = true;
            // Items 5 and 6 are complementary, so checking both ORs to every product in the other
            // sections' result.
            devices.FilterItems.Add(CreateOneFilterItem(devices, 5));
            devices.FilterItems.Add(CreateOneFilterItem(devices, 6));
            devices.FilterItems.Add(CreateOneFilterItem(devices, 23));
            FilterSections.Add(devices);
        }

        private void CreateSection_ProductSeries()
        {
            FilterSection seriesSection = new FilterSection();
            seriesSection.SectionStyle = FilterSectionStyle.VerticalCheckboxes;
            seriesSection.ID = 3;
            seriesSection.Text = UITranslator.GetString((ProFitStringKeys)1730232);
            seriesSection.IsEnabled = true;

            // Collects each distinct group text once; every group then becomes an item with ID 0,
            // matched by text rather than by ID.
            HashSet<string> pgs = new HashSet<string>();

            foreach (var pg in MainTable)
            {
                if (!pgs.Contains(pg.ProductGroupText))
                {
                    pgs.Add(pg.ProductGroupText);
                }
            }

            foreach (var aProductGroup in pgs)
            {
                FilterItem series = new FilterItem();
                series.Section = seriesSection;
                series.OnFilterChanged = new Action<FilterItem>(OnFilterChanged);
                series.ID = 0;
                series.Text = aProductGroup;
                series.ThisIsAProductGroup = true;
                seriesSection.FilterItems.Add(series);
            }

            FilterSections.Add(seriesSection);
        }

        /// <summary>
        /// Tier items carry IDs 36 down to 32, each mapped to one Tier value in
        /// GenerateLinqExpressionForFilterItem.
        /// </summary>
        private void CreateSection_Tier()
        {
            FilterSection section = new FilterSection();
            section.SectionStyle = FilterSectionStyle.HorizontalCheckboxes;
            section.ID = 4;
            section.Text = UITranslator.GetString((ProFitStringKeys)1730233);
            section.IsEnabled = true;
            section.FilterItems.Add(CreateOneFilterItem(section, 36));
            section.FilterItems.Add(CreateOneFilterItem(section, 35));
            section.FilterItems.Add(CreateOneFilterItem(section, 34));
            section.FilterItems.Add(CreateOneFilterItem(section, 33));
            section.FilterItems.Add(CreateOneFilterItem(section, 32));
            FilterSections.Add(section);
        }

        private void CreateSection_Style()
        {
            FilterSection section = new FilterSection();
            section.SectionStyle = FilterSectionStyle.HorizontalCheckboxes;
            section.ID = 5;
            section.Text = UITranslator.GetString((ProFitStringKeys)1730234);
            section.IsEnabled = true;
            section.FilterItems.Add(CreateOneFilterItem(section, 17));
            section.FilterItems.Add(CreateOneFilterItem(section, 19));
            section.FilterItems.Add(CreateOneFilterItem(section, 20));
            section.FilterItems.Add(CreateOneFilterItem(section, 22));
            section.FilterItems.Add(CreateOneFilterItem(section, 16));
            section.FilterItems.Add(CreateOneFilterItem(section, 39));
            FilterSections.Add(section);
        }

        private void CreateSection_Battery()
        {
            // Left out of filtering while the custom style item is active and nothing in this
            // section is checked.
            FilterSection section = new FilterSection();
            section.SectionStyle = FilterSectionStyle.HorizontalCheckboxes;
            section.ID = BATTERY_SECTION_FILTER_ID;
            section.Text = UITranslator.GetString((ProFitStringKeys)1730235);
            section.IsEnabled = true;
            section.FilterItems.Add(CreateOneFilterItem(section, 12));
            section.FilterItems.Add(CreateOneFilterItem(section, 13));
            section.FilterItems.Add(CreateOneFilterItem(section, 14));
            section.FilterItems.Add(CreateOneFilterItem(section, 15));
            section.FilterItems.Add(CreateOneFilterItem(section, 37));
            FilterSections.Add(section);
        }

        /// <summary>
        /// Helper method, makes item-filter creation a little easier and a lot more consistent
        /// </summary>
        private FilterItem CreateOneFilterItem(FilterSection section, int id, bool filterStartsActive = false)
        {
            // Text and tooltip keys are built from the ID, e.g. ID 17 looks up
            // "ProductSelection_Filter_ITEM_17" and "ProductSelection_Filter_ITEMTOOLTIP_17", so a
            // new ID needs both strings.
            return new FilterItem
            {
                Section = section,
                OnFilterChanged = new Action<FilterItem>(OnFilterChanged),
                FilterActive = filterStartsActive,
                ID = id,
                Text = UITranslator.GetString("ProductSelection_Filter_ITEM_" + id.ToString()),
                ToolTipText = UITranslator.GetString("ProductSelection_Filter_ITEMTOOLTIP_" + id.ToString())
            };
        }

        /// <summary>
        /// Checking favorites disables every other section and unchecking re-enables them; their
        /// active items keep their state and count again once favorites is off.
        /// </summary>
        private void OnFavoritesChanged(FilterItem item)
        {
            foreach (var section in FilterSections.Where(s => !s.IsFavorites))
                section.IsEnabled = !item.FilterActive;

            OnPropertyChanged(nameof(VisibleProducts));
        }

        private void OnFilterChanged(FilterItem item)
        {
            // Only activation in a segmented section clears the siblings; deactivating an item or
            // any change in a checkbox section leaves the others as they are.
            if (item.FilterActive && item.Section.SectionStyle == FilterSectionStyle.SegmentedControl)
            {
                foreach (var fi in item.Section.FilterItems.Where(fi => fi.FilterActive && fi != item))
                {
                    fi.FilterActive = false;
                }
            }

            // The change notification comes before the refresh so the product list and the probe
            // results are recomputed from the new item states.
            OnPropertyChanged(nameof(VisibleProducts));

            // Item states have changed, so every section refreshes its visible filter items
            foreach (var section in FilterSections)
                section.RefreshVisibleFilterItems();
        }

        /// <summary>
        /// Reads the first item of the section flagged IsFavorites; a missing or empty section
        /// counts as unchecked.
        /// </summary>
        public bool IsFavoritesChecked()
        {
            var favorites = FilterSections.FirstOrDefault(s => s.IsFavorites);
            if (favorites == null || favorites.FilterItems.Count == 0)
                return false;

            return favorites.FilterItems.First().FilterActive;
        }

        /// <summary>
        /// Uses the same pair match as the favorites filter, so it agrees with what VisibleProducts
        /// shows when favorites is checked.
        /// </summary>
        public bool IsFavorite(int masterProductLineId, string styleKey)
        {
            return Favorites.Any(f => f.Item1 == masterProductLineId && f.Item2 == styleKey);
        }

        public ImageSource LookupImage(int hearingAidConfigurationId, string hardwareParameterSetStyle)
        {
            // The image is always requested for the left side.
            return ProductImageUtils.GetStandardDeviceImage(hearingAidConfigurationId, Side.Left, hardwareParameterSetStyle);
        }

        #region Dispose

        /// <summary>
        /// Finalization is suppressed even though no finalizer exists here; all the work is in
        /// Dispose(bool).
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Disposes managed and unmanaged resources
        /// </summary>
        /// <param name="disposing"></param>
        protected void Dispose(bool disposing)
        {
            // A second call, or a call with false, does nothing; the flag is set only after
            // callbacks are detached.
            if (!disposing || _isDisposed)
                return;

            // Need to remove our handlers, otherwise items hang on to 'this'.
            if(FilterSections is not null)
            {
                // Clears OnFilterChanged on every item, including the favorites item, so the
                // sections no longer call back into this instance.
                foreach (var item in FilterSections.SelectMany(f => f.FilterItems))
                    item.OnFilterChanged = null;
            }

            _isDisposed = true;
        }

        #endregion Dispose
    }
}
