/*
 * Provides a country phone-code picker: a ComboBox listing countries read once from an embedded
 * XML string, each with a dialling code, flag brush and number-length limit, plus a generated
 * "other country" entry. Choosing an item pushes PhoneCode, IsOtherCountry and CountryName out
 * through dependency properties and trims PhoneNumber to that item's limit. Setting CountryName
 * from outside selects the matching item. Setting Region or Country filters the list to one region
 * and moves the named country up. A reentrancy flag stops the selection and CountryName paths from
 * setting off each other.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Xml;
using ProFit.Framework.Components;
using ProFit.Resources.GlobalResources;
using ProFitStringEnums;

namespace ProFit.Controls.General.WPF.PhoneControl
{
    /// <summary>
    /// Immutable entry built from one country element; missing attributes give null strings, false
    /// flags and a length limit of int.MaxValue.
    /// </summary>
    public class CountryCodeItem
    {
        public CountryCodeItem(XmlNode countryNode, Func<string, DrawingBrush> flagImageDetector)
        {
            CountryName = countryNode.Attributes["name"]?.Value;
            Region = countryNode.Attributes["region"]?.Value;
            PhoneCode = countryNode.Attributes["code"]?.Value;
            IsoCode = countryNode.Attributes["isoCode"]?.Value;
            // The resolver receives null when the attribute is absent and an empty string for the
            // generated other-country entry.
            Flag = flagImageDetector.Invoke(countryNode.Attributes["flagResourceName"]?.Value);
            // Only text that parses as true, in any letter case, gives true; absent or malformed
            // text gives false.
            IsDefault = bool.TryParse(countryNode.Attributes["default"]?.Value, out var defaultResult) && defaultResult;
            PhoneNumberFormat = countryNode.Attributes["phoneNumberFormat"]?.Value;
            // An absent or non-numeric limit becomes int.MaxValue, which no string length exceeds,
            // so the number is never trimmed.
            MaxPhoneNumberLength = int.TryParse(countryNode.Attributes["maxPhoneNumberLength"]?.Value, out var maxLength) ? maxLength : int.MaxValue;
            IsOtherCountry = bool.TryParse(countryNode.Attributes["isOtherCountry"]?.Value, out var isOtherCountryResult) && isOtherCountryResult;
        }

        public string CountryName { get; }
        public string Region { get; }
        public string PhoneCode { get; }
        public string IsoCode { get; }
        public DrawingBrush Flag { get; }
        public bool IsDefault { get; }
        public string PhoneNumberFormat { get; }
        public int MaxPhoneNumberLength { get; }
        public bool IsOtherCountry { get; }
    }

    public class PhoneControl : ComboBox
    {
        private const string DefaultIsoCode = "US";
        private const string FlagsSource = "pack://application:,,,/ProFit.App;component/Flags.xaml";

        /// <summary>
        /// Parsed on first access and shared by every PhoneControl; Lazy's default mode is
        /// thread-safe, so ReadCountryCodes runs once.
        /// </summary>
        private static readonly Lazy<List<CountryCodeItem>> _countryCodes =
            new Lazy<List<CountryCodeItem>>(ReadCountryCodes);

        /// <summary>
        /// Raised while the control applies its own changes, so nested DoAsInternalChange calls do
        /// nothing and CoerceCountryName skips its source update.
        /// </summary>
        private bool _isInternalChange;

        public PhoneControl()
        {
            // The second OrderBy is a stable sort, so items stay alphabetical within each group
            // and the other-country entry, where true sorts after false, comes last.
            ItemsSource = _countryCodes.Value
                                       .OrderBy(x => x.CountryName)
                                       .OrderBy(x => x.IsOtherCountry);
            // Looks in the unsorted full list for the US entry; null if there is none.
            SelectedItem = _countryCodes.Value.FirstOrDefault(x => string.Equals(DefaultIsoCode, x.IsoCode));
        }

        public static readonly DependencyProperty PhoneNumberProperty = DependencyProperty.Register(
            nameof(PhoneNumber), typeof(string), typeof(PhoneControl), new PropertyMetadata(string.Empty));

        public string PhoneNumber
        {
            get => (string) GetValue(PhoneNumberProperty);
            set => SetValue(PhoneNumberProperty, value);
        }

        public static readonly DependencyProperty PhoneCodeProperty = DependencyProperty.Register(
            nameof(PhoneCode), typeof(string), typeof(PhoneControl), new PropertyMetadata(string.Empty));

        public string PhoneCode
        {
            get => (string) GetValue(PhoneCodeProperty);
            set => SetValue(PhoneCodeProperty, value);
        }

        public static readonly DependencyProperty IsOtherCountryProperty = DependencyProperty.Register(
            nameof(IsOtherCountry), typeof(bool), typeof(PhoneControl), new PropertyMetadata(false));

        public bool IsOtherCountry
        {
            get => (bool) GetValue(IsOtherCountryProperty);
            set => SetValue(IsOtherCountryProperty, value);
        }

        /// <summary>
        /// The change callback keeps the selection in step with the name, and the coerce callback
        /// runs on every set, even when the value is unchanged.
        /// </summary>
        public static readonly DependencyProperty CountryNameProperty = DependencyProperty.Register(
            nameof(CountryName), typeof(string), typeof(PhoneControl),
            new PropertyMetadata(string.Empty, OnCountryNameChanged, CoerceCountryName));

        public string CountryName
        {
            get => (string) GetValue(CountryNameProperty);
            set => SetValue(CountryNameProperty, value);
        }

        /// <summary>
        /// Region and Country share one callback, which rebuilds ItemsSource whenever either
        /// changes.
        /// </summary>
        public static readonly DependencyProperty RegionProperty = DependencyProperty.Register(
            nameof(Region), typeof(string), typeof(PhoneControl), new PropertyMetadata(null, OnUserRegionOrCountryChanged));

        public string Region
        {
            get => (string)GetValue(RegionProperty);
            set => SetValue(RegionProperty, value);
        }

        public static readonly DependencyProperty CountryProperty = DependencyProperty.Register(
            nameof(Country), typeof(string), typeof(PhoneControl), new PropertyMetadata(null, OnUserRegionOrCountryChanged));

        public string Country
        {
            get => (string)GetValue(CountryProperty);
            set => SetValue(CountryProperty, value);
        }

        protected override void OnSelectionChanged(SelectionChangedEventArgs e)
        {
            base.OnSelectionChanged(e);

            // The wrapper keeps the CountryName set below from re-entering OnCountryNameChanged
            // and reselecting.
            DoAsInternalChange(() =>
            {
                // With no CountryCodeItem selected, the outgoing properties keep their previous
                // values.
                if (SelectedItem is CountryCodeItem selectedCountry)
                {
                    PhoneCode = selectedCountry.PhoneCode;
                    IsOtherCountry = selectedCountry.IsOtherCountry;
                    CountryName = selectedCountry.CountryName;
                    // e.g. a limit of 10 and a 12-character number keeps the first 10 characters;
                    // a null number compares false and is left alone.
                    if (PhoneNumber?.Length > selectedCountry.MaxPhoneNumberLength)
                    {
                        PhoneNumber = PhoneNumber.Substring(0, selectedCountry.MaxPhoneNumberLength);
                    }
                }
            });
        }

        private static void OnCountryNameChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var phoneControlControl = ConvertToPhoneControl(d);
            phoneControlControl.DoAsInternalChange(() =>
            {
                // An empty or unknown name falls back to the US entry, then to the first entry,
                // searching the full list rather than the current ItemsSource.
                var newlySelectedCountry = GetMatchingCountryCode(phoneControlControl.CountryName);
                // This selection change reaches OnSelectionChanged, whose DoAsInternalChange
                // returns at once because the flag is raised, so PhoneCode and IsOtherCountry are
                // set here directly.
                phoneControlControl.SelectedItem = newlySelectedCountry;
                phoneControlControl.PhoneCode = newlySelectedCountry?.PhoneCode;
                phoneControlControl.IsOtherCountry = newlySelectedCountry != null && newlySelectedCountry.IsOtherCountry;
            });
        }

        private static object CoerceCountryName(DependencyObject d, object baseValue)
        {
            var phoneCtrl = ConvertToPhoneControl(d);
            // When an outside caller sets the same name again, no change callback follows, so this
            // pushes the current PhoneCode to its binding source instead; an
            // InvalidOperationException from UpdateSource is swallowed.
            if (!phoneCtrl._isInternalChange && Equals(baseValue, phoneCtrl.CountryName))
            {
                try
                {
                    phoneCtrl.GetBindingExpression(PhoneCodeProperty)?.UpdateSource();
                }
                catch (InvalidOperationException)
                {
                }
            }

            return baseValue;
        }

        /// <summary>
        /// Raises the flag, runs the action and lowers the flag in finally even if the action
        /// throws; a call made while the flag is already raised runs nothing.
        /// </summary>
        private void DoAsInternalChange(Action toDo)
        {
            if (_isInternalChange)
            {
                return;
            }

            _isInternalChange = true;
            try
            {
                toDo?.Invoke();
            }
            finally
            {
                _isInternalChange = false;
            }
        }

        private static List<CountryCodeItem> ReadCountryCodes()
        {
            // Flag brushes come from a packed XAML dictionary in the application assembly; a
            // resource that is not a DrawingBrush gives a null flag.
            var flagResourceDictionary = new ResourceDictionary { Source = new Uri(FlagsSource) };

            DrawingBrush ResolveFlag(string name)
            {
                return flagResourceDictionary?[name] as DrawingBrush;
            }

            var doc = new XmlDocument();
            // Only root/country elements become items, in document order.
            doc.LoadXml(ProFit.Resources.GlobalResources.Resources.PhoneCodes);

            var countryCodeItems = new List<CountryCodeItem>();
            foreach (XmlNode node in doc.SelectNodes("root/country"))
            {
                countryCodeItems.Add(new CountryCodeItem(node, ResolveFlag));
            }

            // The generated other-country entry is appended after every XML country in the raw
            // list.
            countryCodeItems.Add(CreateOtherCountryCodeItem(doc, ResolveFlag));

            return countryCodeItems;
        }

        private static PhoneControl ConvertToPhoneControl(DependencyObject d) =>
            (d as PhoneControl) ?? throw new ArgumentException("Invalid type of argument. PhoneControl object is expected.", nameof(d));

        /// <summary>
        /// The element is created in the same document but never attached, so the entry goes
        /// through the normal constructor; its name is the localized option text, its code, ISO
        /// code and flag name are empty, and with no length attribute it never trims.
        /// </summary>
        private static CountryCodeItem CreateOtherCountryCodeItem(XmlDocument countries, Func<string, DrawingBrush> flagDetector)
        {
            var country = countries.CreateElement("country");
            country.SetAttribute("name", UITranslator.GetString(ProFitStringKeys.PhoneControl_OtherCountryOption));
            country.SetAttribute("code", string.Empty);
            country.SetAttribute("isoCode", string.Empty);
            country.SetAttribute("flagResourceName", string.Empty);
            country.SetAttribute("isOtherCountry", "true");

            return new CountryCodeItem(country, flagDetector);
        }

        private static void OnUserRegionOrCountryChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var phoneControl = ConvertToPhoneControl(d);

            // Keeps the other-country entry and every country whose region equals the control's
            // Region, ignoring case, once both are reduced to letters; e.g. "North America" and
            // "north-america" both match. An unset Region keeps only countries whose region has no
            // letters. The query is deferred and runs again each time it is enumerated.
            var phoneCodes = _countryCodes.Value.Where(x => string.Equals(Clean(x.Region), Clean(phoneControl.Region), StringComparison.InvariantCultureIgnoreCase) || x.IsOtherCountry);

            // determine if region setting should push something to the top of the ordered list
            // (setting desc to display the selected item at the top of the dropdown list)
            if (phoneCodes.Where(x => !x.IsOtherCountry).Any(x => string.Equals(x.CountryName, phoneControl.Country)))
            {
                // Sorts stably by name, then moves the Country match to the top, then moves the
                // other-country entry to the bottom; e.g. with Country "Canada": Canada, the
                // remaining countries A to Z, then other.
                phoneCodes = phoneCodes
                             .OrderBy(x => x.CountryName)
                             .OrderByDescending(x => string.Equals(x.CountryName, phoneControl.Country))
                             .OrderBy(x => x.IsOtherCountry);
            }
            else
            {
                // With no match the descending sort puts the other-country entry first, followed
                // by the countries A to Z.
                phoneCodes = phoneCodes
                             .OrderBy(x => x.CountryName)
                             .OrderByDescending(x => x.IsOtherCountry);
            }

            phoneControl.ItemsSource = phoneCodes;
            // Reselects from the filtered list using the current CountryName, falling back to US
            // or the first item; the flag is down here, so OnSelectionChanged updates the outgoing
            // properties.
            phoneControl.SelectedItem = GetMatchingCountryCode(phoneControl.CountryName, phoneCodes);
        }

        /// <summary>
        /// Tries an exact, case-sensitive name match, then the US ISO code, then the first item,
        /// and returns null for an empty list. Among several matches the one marked default wins;
        /// e.g. two entries with the same name where only the second is marked default returns the
        /// second.
        /// </summary>
        public static CountryCodeItem GetMatchingCountryCode(string countryName, IEnumerable<CountryCodeItem> availableList = null)
        {
            IEnumerable<CountryCodeItem> codeItems = availableList ?? _countryCodes.Value;

            if (!string.IsNullOrEmpty(countryName))
            {
                var matchingItems = codeItems.Where(x => string.Equals(countryName, x.CountryName));
                if (matchingItems.Any())
                {
                    return matchingItems.FirstOrDefault(x => x.IsDefault) ?? matchingItems.First();
                }
            }

            var matchingDefaultCountryItems = codeItems.Where(x => string.Equals(DefaultIsoCode, x.IsoCode));
            if (matchingDefaultCountryItems.Any())
            {
                return matchingDefaultCountryItems.FirstOrDefault(x => x.IsDefault) ??
                       matchingDefaultCountryItems.First();
            }

            return codeItems.FirstOrDefault();
        }

        // Ensures only English letter characters are kept.
        internal static string Clean(string input)
        {
            // Null, empty or whitespace input gives an empty string; e.g. "Asia/Pacific" becomes
            // "AsiaPacific".
            return string.IsNullOrWhiteSpace(input) ? string.Empty : Regex.Replace(input, "[^a-zA-Z]", "");
        }
    }
}
