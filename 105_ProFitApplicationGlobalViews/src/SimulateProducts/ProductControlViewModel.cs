/*
 * View model for one product tile. The constructor only stores its dependencies and a placeholder
 * name. LoadAsync fills in the name, image, favorite state and optional tooltip from the
 * configuration on a background task and raises change notifications for them. The IsFavorite
 * setter writes favorite changes through the ProductInitialSelectionManager. NavigateToDetailView
 * reads one filter flag from the parent's filter sections and selects the same product group, item
 * and style on both the left and right sides of the ProductSelectionManager. It then asks the
 * AppController to show the fitting-option selection view.
 */
using System;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Media;
using ProFit.Application.MVC;
using ProFit.Controls.General.WPF;
using ProFit.ProductSelection;
using ProFit.ProductSelection.Data;
using System.Linq;
using Zenrovio.Shared.Controls.WPF;

namespace ProFit.Application.GlobalViews.SimulateProducts
{
    public class ProductControlViewModel : ViewModelBase
    {
        private ProductSelectionConfiguration _config;
        private ProductInitialSelectionManager _initialSelectionManager;
        private ProductSelectionManager _productSelectionManager;
        private int _productItemId;
        private string _styleKey;
        private readonly MasterViewModel _parentVM;
        private bool _showProductFamilyToolTip;

        public ProductControlViewModel(
            ProductInitialSelectionManager initialSelectionManager,
            ProductSelectionManager manager,
            ProductSelectionConfiguration config,
            MasterViewModel parent,
            bool showProductFamilyToolTip)
        {
            _initialSelectionManager = initialSelectionManager;
            _productSelectionManager = manager;
            // Placeholder text that is shown until RetrieveProductInfo replaces it.
            ProductName = "Family/Tier/Battery";
            _config = config;
            _parentVM = parent;
            _showProductFamilyToolTip = showProductFamilyToolTip;
        }

        /// <summary>
        /// Does nothing when there is no configuration. Otherwise it starts the task and returns at
        /// once, so the caller does not wait for the data.
        /// </summary>
        public void LoadAsync()
        {
            if(_config != null)
            {
                var t = new Task(() =>
                {
                    RetrieveProductInfo(_config);
                });

                t.Start();
            }
        }

        private void RetrieveProductInfo(ProductSelectionConfiguration config)
        {
            _productItemId = config.ProductItemId;
            _styleKey = config.MarketedStyleUntranslatedKey;
            var productText = config.ProductItemText;
            // For example, an item text of "A" and a marketed style of "B" give "A B".
            ProductName = productText + " "  + config.MarketedStyle;
            Image = _initialSelectionManager.LookupImage(config.MarketedHearingAidConfiguration.HearingAidConfigurationId, config.MarketedHearingAidConfiguration.HardwareParameterSetStyle);
            // This writes the backing field rather than the property, so loading the stored
            // favorite state does not call AddFavorite or RemoveFavorite.
            _isFavorite = _initialSelectionManager.IsFavorite(_productItemId, _styleKey);

            OnPropertyChanged("IsFavorite");
            OnPropertyChanged("ProductName");
            OnPropertyChanged("Image");
            // The tooltip is built from the product profile and tier only when the constructor
            // flag asks for it. Otherwise it stays null.
            if (_showProductFamilyToolTip)
            {
                ToolTipText = config.MarketedHearingAidConfiguration.ProductProfile + " " + config.MarketedHearingAidConfiguration.Tier;
                OnPropertyChanged("ToolTipText");
            }
        }

        public string ToolTipText { get; protected set; }

        public string ProductName { get; protected set; }

        public ImageSource Image { get; protected set; }

        private bool _isFavorite;
        /// <summary>
        /// After SetProperty, the setter calls AddFavorite or RemoveFavorite based on the new
        /// value, on every assignment.
        /// </summary>
        public bool IsFavorite
        {
            get { return _isFavorite; }
            set
            {
                SetProperty(ref _isFavorite, value, "IsFavorite");

                if (_isFavorite)
                    _initialSelectionManager.AddFavorite(_productItemId, _styleKey);
                else
                    _initialSelectionManager.RemoveFavorite(_productItemId, _styleKey);
            }
        }

        /// <summary>
        /// The size values are read from static members of ProductGridControlViewModel, so every
        /// tile shares them.
        /// </summary>
        public int ProductWidth => ProductGridControlViewModel.ProductControlWidth;

        public int ProductHeight => ProductGridControlViewModel.ProductControlHeight;

        /// <summary>
        /// Only the top and right edges get margin, each 10 less than ProductControlMargin. For
        /// example, a margin of 20 gives (0, 10, 10, 0).
        /// </summary>
        public Thickness ProductMargin => new Thickness(0, ProductGridControlViewModel.ProductControlMargin - 10, ProductGridControlViewModel.ProductControlMargin - 10, 0);

        /// <summary>
        /// Returns quietly for a tile that has no configuration.
        /// </summary>
        public void NavigateToDetailView()
        {
            if (_config == null)
                return;

            try
            {
                var filterActive = false;

                // Looks for the filter item with ID 23 in the section with ID 2. If either is
                // missing, filterActive stays false. The resulting flag is passed to
                // SetSelectedProduct as isCros.
                var favorites = _parentVM.ProductInitialSelectionManager.FilterSections.FirstOrDefault(s => s.ID == 2);
                if(favorites != null)
                {
                    var showOnlyCrosProductsFilterItem = favorites.VisibleFilterItems.FirstOrDefault(cb => cb.ID == 23);
                    if(showOnlyCrosProductsFilterItem != null)
                    {
                        filterActive = showOnlyCrosProductsFilterItem.FilterActive;
                    }
                }


                // The finally block restores the cursor even if the selection or the navigation
                // throws.
                ApplicationCursorManager.SetCursor(CursorType.Wait);
                SetSelectedProduct(_config.ProductGroupText, _config.MarketedStyleUntranslatedKey, _config.ProductItemId, true, filterActive);
                AppController.Instance.NavigateToSelection(SelectionViewType.FittingOption);

            }
            finally
            {
                ApplicationCursorManager.RestoreFromCursor(CursorType.Wait);
            }
        }

        /// <summary>
        /// First throws InvalidOperationException when no group has this text or the group has no
        /// item with this ID. The same item is selected for both sides.
        /// </summary>
        public void SetSelectedProduct(string productGroupText, string styleKey, int productItemId, bool isNavigating, bool isCros)
        {
            var group = _productSelectionManager.ProductGroups.First(g => g.Text == productGroupText);
            var productItem = (ProductItem)group.ProductItems.First(i => i.ID == productItemId);
            productItem.IsCrosDevice = isCros;
            group.SelectedProductItemLeft = productItem;
            group.SelectedProductItemRight = productItem;

            _productSelectionManager.SelectedProductGroupLeft = group;
            _productSelectionManager.SelectedProductGroupRight = group;

            // The item is chosen on each side before its style is set, because the style is looked
            // up in that side's Styles collection.
            _productSelectionManager.Selections.Left.ChooseProductItem(productItem.ID);
            _productSelectionManager.Selections.Right.ChooseProductItem(productItem.ID);

            var leftSide = _productSelectionManager.Selections.Left;
            var rightSide = _productSelectionManager.Selections.Right;

            SetSelectedStyleOnProductSelectionSide(styleKey, leftSide);
            SetSelectedStyleOnProductSelectionSide(styleKey, rightSide);
        }

        private void SetSelectedStyleOnProductSelectionSide(string styleKey, ProductSelectionSide productSelectionSide)
        {
            // Throws when the side offers no style with this key, so an unknown key never leaves
            // the previous style silently in place.
            var style = productSelectionSide.Styles.FirstOrDefault(s => s.Key == styleKey);

            if (style == null)
            {
                throw new Exception("Style not found");
            }

            productSelectionSide.SelectedStyle = style;
        }
    }
}
