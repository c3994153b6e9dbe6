/*
 * Builds the list of name/value rows shown for one instrument's configuration and copies selected
 * rows, or the whole screen, to the clipboard as text. The constructor runs
 * GetInstrumentConfigurationItems once, which concatenates the per-category iterators in a fixed
 * order: hearing aid, marketing, miscellaneous, live device (only when a fitting instrument was
 * supplied) and software versions. Each category method is a lazy iterator that reads the
 * configuration, the virtual hearing aid or the fitting instrument only when enumerated. The
 * copy-tab command calls the same iterators again rather than reading the stored collection, so
 * its text is rebuilt from current data and leaves out the software rows.
 */
using System;

namespace ProFit.Application.TechnicalToolbox
{
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Text;
    using System.Windows;
    using System.Windows.Input;
    using PRINOZO.Common.ComponentFramework.Data;
    using PRINOZO.Common.Definition.FirmwareStructures;
    using PRINOZO.Common.Logging;
    using Zenrovio.Shared.Framework.MVVM;
    using PRINOZO.TeldeLia.Definition.ProductStructures;
    using PRINOZO.TeldeLia.DataAccess;
    using PRINOZO.VirtualFitting.HearingAid;
    using ProFit.Application.FittingLogicCore;
    using ProFit.Framework.Configuration;
    using ProFit.Framework.Utils;

    /// <summary> View model for the configuration of a single instrument </summary>
    public class ConfigurationSideViewModel : ViewModelBase
    {
        /// <summary>
        /// Source of the firmware configuration version, the LPI version and the marketed product
        /// name; read only while the iterators are enumerated.
        /// </summary>
        private readonly IVirtualHearingAid _virtualHearingAid;
        /// <summary>
        /// Provides almost every displayed value and the configuration id used for the design
        /// lookup; dereferenced without a null check, so it must be non-null.
        /// </summary>
        private readonly IMarketedHearingAidConfiguration _marketedHearingAidConfiguration;
        /// <summary>
        /// May be null; a null value removes the live device rows from the list and from the copied
        /// tab text.
        /// </summary>
        private readonly IFittingInstrument _fittingInstrument;
        /// <summary>
        /// Placeholder value for all three live device rows when the instrument reports no serial
        /// number.
        /// </summary>
        public const string Simulated = "<Simulated>";

        /// <summary> Properties on this model to be listed and copied in the view </summary>
        public ObservableCollection<InstrumentConfigurationItem> InstrumentConfigurationItems { get; }


        /// <summary> Constructor for a single instrument's configuration </summary>
        /// <param name="virtualHearingAid"> The VirtualHearingAid that holds data needed for displaying some of the configuration items </param>
        /// <param name="marketedHearingAidConfiguration"> The configuration of this instrument </param>
        /// <param name="fittingInstrument"> The fitting instrument </param>
        public ConfigurationSideViewModel(
            IVirtualHearingAid virtualHearingAid,
            IMarketedHearingAidConfiguration marketedHearingAidConfiguration,
            IFittingInstrument fittingInstrument)
        {
            _virtualHearingAid = virtualHearingAid;
            _marketedHearingAidConfiguration = marketedHearingAidConfiguration;
            _fittingInstrument = fittingInstrument;

            // The category iterators are run to completion here and copied into the collection, so
            // the view gets a one-time snapshot; nothing in this class adds to it later.
            InstrumentConfigurationItems = new ObservableCollection<InstrumentConfigurationItem>(GetInstrumentConfigurationItems());
            // The three copy commands take the selected items from the view, or nothing for the
            // tab copy, as their parameter.
            CopyValueCommand = new DelegateCommand(ExecuteCopyValueCommand);
            CopyRowCommand = new DelegateCommand(ExecuteCopyRowCommand);
            CopyTabCommand = new DelegateCommand(ExecuteCopyTabCommand);

        }


        /// <summary> Create a list of information to be displayed based on the configuration </summary>
        /// <returns>List of InstrumentConfigutationItems</returns>
        private IEnumerable<InstrumentConfigurationItem> GetInstrumentConfigurationItems()
        {
            var instrumentConfigurationItems = new List<InstrumentConfigurationItem>();

            // AddRange enumerates each iterator fully, so the rows appear in the order added here,
            // category by category.
            instrumentConfigurationItems.AddRange(GetHearingAidConfigurationItems());
            instrumentConfigurationItems.AddRange(GetMarketingConfigurationItems());
            instrumentConfigurationItems.AddRange(GetMiscellaneousConfigurationItems());

            // Without a fitting instrument the live device category is skipped entirely, because
            // its iterator dereferences _fittingInstrument for the serial number.
            if (_fittingInstrument != null)
            {
                instrumentConfigurationItems.AddRange(GetLiveDeviceDetailsItems());
            }

            instrumentConfigurationItems.AddRange(GetSoftwareVersionItems());

            return instrumentConfigurationItems;
        }

        /// <summary> Create the Hearing Aid configuration items </summary>
        /// <returns> IEnumerable of the Hearing Aid config items </returns>
        private IEnumerable<InstrumentConfigurationItem> GetHearingAidConfigurationItems()
        {
            InstrumentConfigurationItemCategory category = InstrumentConfigurationItemCategory.HearingAidConfiguration;
            // The configuration id row carries a hyperlink built from the same id, so
            // ShowHyperlink is true for it.
            yield return new InstrumentConfigurationItem("Hearing Aid Configuration ID", _marketedHearingAidConfiguration.HearingAidConfigurationId.ToString(), 
                category, 
                $"https://configdata.example/hearing-aid-configuration-detail;aidStorageHearingAidConfigurationId={_marketedHearingAidConfiguration.HearingAidConfigurationId}");
            yield return new InstrumentConfigurationItem("Product Profile", _marketedHearingAidConfiguration.ProductProfile, category);
            yield return new InstrumentConfigurationItem("Tier", _marketedHearingAidConfiguration.Tier, category);
            // Matrix, shell code and the other non-string members are turned into text with
            // ToString so every row holds a string value.
            yield return new InstrumentConfigurationItem("Matrix", _marketedHearingAidConfiguration.Matrix.ToString(), category);
            yield return new InstrumentConfigurationItem("Circuit Configuration", _marketedHearingAidConfiguration.CircuitConfiguration.Name.ToString(), category);
            // Shows the Style name followed by its numeric value, using invariant formatting; for
            // example a value named A with number 3 gives "A (3)".
            var style = FormattableString.Invariant($"{_marketedHearingAidConfiguration.Style} ({Convert.ToInt32(_marketedHearingAidConfiguration.Style)})");
            yield return new InstrumentConfigurationItem("Style", style, category);
            yield return new InstrumentConfigurationItem("Shell Code", _marketedHearingAidConfiguration.ShellCode.ToString(), category);
            yield return new InstrumentConfigurationItem("Product Type", _marketedHearingAidConfiguration.ProductType.ToString(), category);
            yield return new InstrumentConfigurationItem("Connectivity Capabilities", _marketedHearingAidConfiguration.ConnectivityCapabilities.ToString(), category);
            yield return new InstrumentConfigurationItem("Is Rechargeable", _marketedHearingAidConfiguration.IsRechargeable.ToString(), category);
            // The design lookup runs when enumeration reaches this point; if it fails both parts
            // are "ERROR", so the row reads "ERROR (ERROR)".
            var (permanentId, description) = LookupHearingAidDesign();
            yield return new InstrumentConfigurationItem("HearingAidDesign", description + " (" + permanentId + ")", category, $"https://configdata.example/hearing-aid-design;permanentId={permanentId};mode=published");

        }

        /// <summary>
        /// Looks up the design for this configuration id through the repository provider and
        /// returns its permanent id as text together with its description; any exception while
        /// getting the provider or doing the lookup is swallowed and replaced by the "ERROR" pair.
        /// </summary>
        private (string permanentId, string description) LookupHearingAidDesign()
        {
            try
            {
                var provider = NGDataUtils.RepositoryContainer.GetRepository<IInstrumentConfigurationProvider>();
                HearingAidDesignDetailsDataResult result = provider.LookupHearingAidDesignDetails(_marketedHearingAidConfiguration.HearingAidConfigurationId);

                var integerResult = result.PermanentId;
                return (integerResult.ToString(), result.Description);
            }
            catch
            {
                // ignored. This is a best effort experience
                return ("ERROR", "ERROR");
            }
            
        }

        /// <summary> Create the Marketing configuration items </summary>
        /// <returns> IEnumerable of the Marketing config items </returns>
        private IEnumerable<InstrumentConfigurationItem> GetMarketingConfigurationItems()
        {
            InstrumentConfigurationItemCategory category = InstrumentConfigurationItemCategory.MarketingConfiguration;
            yield return new InstrumentConfigurationItem("Master Marketing Line ID", _marketedHearingAidConfiguration.MasterMarketingLineId.ToString(), category);
            // The translated product name depends on the virtual hearing aid as well as the
            // configuration.
            yield return new InstrumentConfigurationItem("Translated Product Name", _marketedHearingAidConfiguration.GetMarketedProductName(_virtualHearingAid), category);
            yield return new InstrumentConfigurationItem("Translated Product Series", _marketedHearingAidConfiguration.GetMarketedProductSeries(), category);
            // Converts the configuration to its key and asks for the equivalent product and series
            // names; the tuple is split across the next two rows.
            var (productName, productSeriesName) = _marketedHearingAidConfiguration.ToMarketedHearingAidConfigurationKey().GetMarketedProductAndSeriesNamesAsZenrovioUsa();
            yield return new InstrumentConfigurationItem("Zenrovio Product Name Equivalent", productName, category);
            yield return new InstrumentConfigurationItem("Zenrovio Product Series Equivalent", productSeriesName, category);
            yield return new InstrumentConfigurationItem("Instrument Brand", _marketedHearingAidConfiguration.Brand, category);
            // Catalog is shown as name followed by id in parentheses, formatted invariantly.
            var catalog = FormattableString.Invariant($"{_marketedHearingAidConfiguration.CatalogName} ({_marketedHearingAidConfiguration.CatalogId})");
            yield return new InstrumentConfigurationItem("Instrument Catalog", catalog, category);
        }

        /// <summary> Create the Miscellaneous configuration items </summary>
        /// <returns> IEnumerable of the Miscellaneous config items </returns>
        private IEnumerable<InstrumentConfigurationItem> GetMiscellaneousConfigurationItems()
        {
            InstrumentConfigurationItemCategory category = InstrumentConfigurationItemCategory.Miscellaneous;
            yield return new InstrumentConfigurationItem("Cros Device Type", _marketedHearingAidConfiguration.CrosDeviceType.ToString(), category);
            yield return new InstrumentConfigurationItem("Side", _marketedHearingAidConfiguration.Side.ToString(), category);
            yield return new InstrumentConfigurationItem("Hardware ParameterSet Style", _marketedHearingAidConfiguration.HardwareParameterSetStyle, category);
            yield return new InstrumentConfigurationItem("Firmware Configuration Version", _virtualHearingAid.FirmwareConfigurationVersion.String, category);
            // The LPI version is read only when the IsPiccolo check on the firmware platform
            // passes; otherwise the row shows "N/A".
            var lpiVersion = _virtualHearingAid.FirmwareConfigurationVersion.FirmwarePlatform.IsPiccolo() ? _virtualHearingAid.LogicalParameterInterfaceVersion.ToString() : "N/A";
            yield return new InstrumentConfigurationItem("LPI Version", lpiVersion, category);
        }


        /// <summary> Create the Live Device Details configuration items </summary>
        /// <returns> IEnumerable of the Live Device Details items</returns>
        private IEnumerable<InstrumentConfigurationItem> GetLiveDeviceDetailsItems()
        {
            InstrumentConfigurationItemCategory category = InstrumentConfigurationItemCategory.LiveDeviceDetails;
            // An empty or null serial number switches all three rows to the Simulated placeholder,
            // so this category always yields exactly three rows with the same names.
            if(!string.IsNullOrEmpty(_fittingInstrument.SerialNumber))
            {
                yield return new InstrumentConfigurationItem("Serial Number", _fittingInstrument.SerialNumber, category);
                // The null-conditional gives a null value when no firmware version is present.
                yield return new InstrumentConfigurationItem("Firmware Version", _fittingInstrument.FirmwareVersion?.ToString(), category);
                // The hybrid ID comes from the device model that the communications manager
                // returns for this instrument's side.
                yield return new InstrumentConfigurationItem("Hybrid ID", _fittingInstrument.CommServices.CommunicationsManager.GetDeviceModel(_fittingInstrument.Side).UniqueDeviceId, category);
            } 
            else
            {
                yield return new InstrumentConfigurationItem("Serial Number", Simulated, category);
                yield return new InstrumentConfigurationItem("Firmware Version", Simulated, category);
                yield return new InstrumentConfigurationItem("Hybrid ID", Simulated, category);
            }
            
        }


        /// <summary> Create the Software Version Details configuration items </summary>
        /// <returns> IEnumerable of the Software Version Details items</returns>
        private IEnumerable<InstrumentConfigurationItem> GetSoftwareVersionItems()
        {
            InstrumentConfigurationItemCategory category = InstrumentConfigurationItemCategory.SoftwareDetails;
            const string melverexUrl = "https://configdata.example/export-data";

            yield return new InstrumentConfigurationItem("Pro Fit Marketing Version", VersionNumberProvider.Instance.ProFitDisplayVersion, category);
            yield return new InstrumentConfigurationItem("Pro Fit Build Version", VersionNumberProvider.Instance.ProFitBuildVersion, category);
            // The assembly version row is added only as a fallback when the build version equals
            // UnknownVersion, so this category has four or five rows.
            if(VersionNumberProvider.Instance.ProFitBuildVersion == VersionNumberProvider.UnknownVersion)
            {
                yield return new InstrumentConfigurationItem("Pro Fit Assembly Version", VersionNumberProvider.Instance.ProFitAssemblyVersion, category);
            }

            yield return new InstrumentConfigurationItem("PRINOZO Version", VersionNumberProvider.Instance.DORMEREX2Version, category);

            // Only this software row has a hyperlink.
            yield return new InstrumentConfigurationItem("Melverex data version", VersionNumberProvider.Instance.MelverexVersion, category, melverexUrl);
        }

        #region Commands

        /// <summary> Selected Value Copy command </summary>
        public ICommand CopyValueCommand { get; set; }

        /// <summary> Selected Row Copy command </summary>
        public ICommand CopyRowCommand { get; set; }

        /// <summary> Copy the whole tab command </summary>
        public ICommand CopyTabCommand { get; set; }

        /// <summary> Copy the Value(s) to the clipboard </summary>
        /// <param name="parameter"> SelectedItems of List View </param>
        private void ExecuteCopyValueCommand(object parameter)
        {
            // The parameter is expected to be the view's selected items, each an
            // InstrumentConfigurationItem.
            var validItems = parameter as System.Collections.IList;

            // Picks values from the selected item.
            if (validItems.Count != 0)
            {
                var clipboard = new StringBuilder();

                // Every value except the last is followed by a line break and the last is appended
                // bare, so the text has no trailing newline; values "a" and "b" give "a", a
                // newline, then "b", and a single selection skips the loop.
                for (int i = 0; i < validItems.Count - 1; i++)
                {
                    clipboard.AppendLine((validItems[i] as InstrumentConfigurationItem).Value);
                }
                clipboard.Append((validItems[validItems.Count - 1] as InstrumentConfigurationItem).Value);

                Clipboard.SetText(clipboard.ToString());
            }
        }

        /// <summary> Copy the Selected Row to the clipboard in the format name<tab><tab>value<newline> </summary>
        /// <param name="parameter"> SelectedItems of List View </param>
        private void ExecuteCopyRowCommand(object parameter)
        {
            // Same selection parameter as the value copy, but each line carries the name as well.
            var validItems = parameter as System.Collections.IList;

            // Picks values from the selected item.
            if (validItems.Count != 0)
            {
                var clipboard = new StringBuilder();
                // Each row becomes name, two tabs, value; all but the last end in a line break, so
                // the copied text has no trailing newline.
                for (int i = 0; i < validItems.Count - 1; i++)
                {
                    var item = validItems[i] as InstrumentConfigurationItem;
                    clipboard.Append(item.Name).Append("\t\t").AppendLine(item.Value);
                }
                clipboard.Append((validItems[validItems.Count - 1] as InstrumentConfigurationItem).Name)
                    .Append("\t\t").Append((validItems[validItems.Count - 1] as InstrumentConfigurationItem).Value);
                Clipboard.SetText(clipboard.ToString());
            }
        }

        /// <summary> Copies the entire configuration screen to the clipboard </summary>
        /// <param name="obj"> the configuration screen items list </param>
        private void ExecuteCopyTabCommand(object obj)
        {
            var clipboard = new StringBuilder();
            // Fresh iterators are created instead of reading InstrumentConfigurationItems, so the
            // design lookup and all values are fetched again when the loops run.
            var his = GetHearingAidConfigurationItems();
            var marketing = GetMarketingConfigurationItems();
            var misc = GetMiscellaneousConfigurationItems();
            // Creating the live iterator is harmless when _fittingInstrument is null because its
            // body runs only when enumerated, and it is enumerated only inside the null check
            // below.
            var live = GetLiveDeviceDetailsItems();
            var sw = GetSoftwareVersionItems();

            // Each category name is written as a header line, followed by its rows indented by two
            // spaces in the form name, two tabs, value, each ending in a line break.
            clipboard.AppendLine(InstrumentConfigurationItemCategory.HearingAidConfiguration.Name);
            foreach (var item in his)
            {
                clipboard.Append("  ").Append(item.Name).Append("\t\t").AppendLine(item.Value);
            }

            clipboard.AppendLine(InstrumentConfigurationItemCategory.MarketingConfiguration.Name);
            foreach (var item in marketing)
            {
                clipboard.Append("  ").Append(item.Name).Append("\t\t").AppendLine(item.Value);
            }

            clipboard.AppendLine(InstrumentConfigurationItemCategory.Miscellaneous.Name);
            foreach (var item in misc)
            {
                clipboard.Append("  ").Append(item.Name).Append("\t\t").AppendLine(item.Value);
            }

            // The live device header is written even without a fitting instrument; in that case no
            // rows follow it.
            clipboard.AppendLine(InstrumentConfigurationItemCategory.LiveDeviceDetails.Name);
            if (_fittingInstrument != null)
            {
                foreach (var item in live)
                {
                    clipboard.Append("  ").Append(item.Name).Append("\t\t").AppendLine(item.Value);
                }
            }

            // Software Version details are not copied
            Clipboard.SetText(clipboard.ToString());
        }
        #endregion
    }
}
