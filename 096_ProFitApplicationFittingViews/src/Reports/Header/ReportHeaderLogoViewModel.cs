using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using PRINOZO.Common.Extensions.System;
using ProFit.Framework.Preferences.UserPreferencesLogicCore;
using ProFit.Framework.Preferences.UserPreferencesLogicCore.ReportHeaderImageProvider;
using Zenrovio.Shared.Framework.MVVM;

namespace ProFit.Application.FittingViews.Reports.Header
{
    /// <summary>
    ///     Represents a <see cref="PropertyChangedViewModel" /> for the header logo information in Report.
    /// </summary>
    public class ReportHeaderLogoViewModel : PropertyChangedViewModel
    {
        private readonly IReportHeaderLogoDataProvider _dataProvider;

        /// <summary>
        ///     Initializes a new instance of the<see cref="ReportHeaderLogoViewModel" /> class.
        /// </summary>
        /// <param name="dataProvider">Contains information for report header.</param>
        public ReportHeaderLogoViewModel(IReportHeaderLogoDataProvider dataProvider)
        {
            this._dataProvider = dataProvider.ThrowIfNull(nameof(dataProvider));
            // The provider keeps this view model alive through the subscription, which is never
            // removed here.
            this._dataProvider.LogoDataChanged += this.DataProviderOnLogoDataChanged;
        }

        private void DataProviderOnLogoDataChanged(object sender, EventArgs eventArgs)
        {
            // All four derived properties depend on the provider, so each is raised again when the
            // provider changes.
            OnPropertyChanged(nameof(this.IsImageVisible));
            OnPropertyChanged(nameof(this.IsTextVisible));
            OnPropertyChanged(nameof(this.ManufacturerOrPersonalLogo));
            OnPropertyChanged(nameof(this.TextLines));
        }

        /// <summary>
        ///     Returns the flag to determine whether to display image or not.
        /// </summary>
        public bool IsImageVisible =>
            this._dataProvider.ReportHeaderSelectedOption != ReportHeaderOptions.PersonalText;

        /// <summary>
        ///     Returns the flag to determine whether to display text or not.
        /// </summary>
        public bool IsTextVisible => !this.IsImageVisible;

        /// <summary>
        ///     Returns the report header logo manufacturer image or custom personal logo image.
        /// </summary>
        public Brush ManufacturerOrPersonalLogo
        {
            get
            {
                switch (this._dataProvider.ReportHeaderSelectedOption)
                {
                    case ReportHeaderOptions.ManufacturerLogo:
                        return GetManufacturerLogo();
                    case ReportHeaderOptions.PersonalLogo:
                        return this.GetPersonalLogo();
                    default:
                        // Options other than manufacturer or personal logo give no brush.
                        return null;
                }
            }
        }

        private Brush GetPersonalLogo()
        {
            var source = ReportHeaderWpfImageProvider.GetReportHeaderImage(this._dataProvider);

            // No stored personal image gives a null brush, so nothing is drawn.
            if (source == null)
            {
                return null;
            }

            return new ImageBrush(source);
        }

        private static Brush GetManufacturerLogo()
        {
            const string ORIGINAL_LOGO = "reportHeaderLogo";
            // Both names are the same string, so that resource is looked up twice before the brand
            // brush.
            const string MULTENANT_LOGO = "reportHeaderLogo";
            const string BRAND_LOGO = "brandPrimaryBrush";

            var brandLogoNames = new List<string> {MULTENANT_LOGO, ORIGINAL_LOGO, BRAND_LOGO};

            foreach (var logoName in brandLogoNames)
            {
                // TryFindResource returns null when the key is missing, so the next name is tried.
                var brush = System.Windows.Application.Current.TryFindResource(logoName) as Brush;

                if (brush != null)
                {
                    return brush;
                }
            }

            // Black is the fallback when no listed resource resolves to a Brush.
            return Brushes.Black;
        }

        /// <summary>
        ///     Returns the set of lines for report header custom text.
        /// </summary>
        public IEnumerable<string> TextLines
        {
            get
            {
                // Lines keep their order from one to four; null, empty and whitespace-only lines
                // are dropped, so all blank gives an empty list.
                var textLines = new List<string>
                {
                    this._dataProvider.ReportHeaderTextLine1, this._dataProvider.ReportHeaderTextLine2,
                    this._dataProvider.ReportHeaderTextLine3, this._dataProvider.ReportHeaderTextLine4
                };

                return textLines.Where(x => !string.IsNullOrWhiteSpace(x));
            }
        }
    }
}
