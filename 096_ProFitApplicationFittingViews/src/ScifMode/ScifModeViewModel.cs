/*
 * Drives the SCIF mode screen, which has two jobs: a per-side boolean adjustment for the
 * SCIF-enabled setting, and exporting a SCIF compliance letter. The letter command finds the
 * template PDF for the chosen language under the config folder. It then uses PDFsharp to stamp the
 * date, product names, client name and serial numbers onto page one, saves the result to the temp
 * folder and opens it with the default application. The product names and serial numbers come from
 * the supported instruments. CrosTransmitterSerialNumber must be set before the command runs if a
 * CROS transmitter's serial number is to appear on the letter. Which letter languages are offered
 * is fixed in the constructor from the current target audience.
 */
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.VirtualFitting.Features.AcousticOptions;
using ProFit.Application.FittingLogicCore;
using ProFit.Application.FittingLogicCore.SessionNotes;
using ProFit.Application.FittingViews.AdjustmentBinding;
using ProFit.Application.FittingViews.AdjustmentBinding.AdjustmentFactories;
using ProFit.Application.FittingViews.Reports.DeviceGuide.Translation;
using ProFit.Controls.CustomMessageCore;
using ProFit.Controls.General.WPF;
using ProFit.Framework.Communications.Interfaces;
using ProFit.Framework.Components;
using ProFit.Framework.Configuration;
using ProFit.Framework.Utils;
using ProFit.OfficeSystem;
using ProFit.Resources.GlobalResources;
using PdfSharp.Drawing;
using PdfSharp.Pdf;
using PdfSharp.Pdf.IO;
using Zenrovio.Shared.Controls.WPF;
using Zenrovio.Shared.Framework.MVVM;
using System;
using System.ComponentModel.Composition;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text;
using System.Windows.Input;
using static ProFit.Application.FittingLogicCore.SessionNotes.SessionNotesAdjustmentDetailsFactory;
using static ProFitStringEnums.ProFitStringKeys;

namespace ProFit.Application.FittingViews.ScifMode;

/// <summary>
/// Each import gets a new instance because the creation policy is NonShared.
/// </summary>
[Export]
[PartCreationPolicy(CreationPolicy.NonShared)]
public class ScifModeViewModel : SupportedSideAdjustmentFittingViewModel
{
    private const string EnglishScifComplianceLetter = "SCIF Form.en.pdf";
    private const string SpanishScifComplianceLetter = "SCIF Form.es.pdf";

    /// <summary>
    /// Flags value built once in the constructor; the two availability properties read it.
    /// </summary>
    private readonly ScifComplianceLetterLanguage _supportedScifComplianceLetterLanguages;

    /// <summary>
    /// Contains the SCIF Compliance Letters for the supported languages
    /// </summary>
    private readonly string _scifComplianceLetterBasePath = Path.Combine("ScifMode", "SCIF Compliance Letter");

    /// <summary>
    /// View model for the IsScifEnabled adjustment
    /// </summary>
    private BinauralBooleanAdjustmentCompositeViewModel? _isScifEnabledViewModel;

    [ImportingConstructor]
    public ScifModeViewModel(IFittingViewModelContext context) : base(context)
    {
        // The sender is this view model; if nothing has subscribed, the command does nothing.
        OkCommand = new DelegateCommand(_ => CloseRequested?.Invoke(this, System.EventArgs.Empty));
        // The command parameter must be a ScifComplianceLetterLanguage value; the handler ignores
        // any other parameter.
        ScifComplianceLetterCommand = new DelegateCommand(ExecuteScifComplianceLetterCommand);

        string currentTargetAudience = TranslationContext.CurrentTargetAudience;
        // The Brarilio and PrinovanGroup audiences are offered only the English letter; every
        // other audience gets both English and Spanish.
        if (currentTargetAudience == TargetAudience.Brarilio || currentTargetAudience == TargetAudience.PrinovanGroup)
        {
            _supportedScifComplianceLetterLanguages |= ScifComplianceLetterLanguage.English;
        }
        else
        {
            _supportedScifComplianceLetterLanguages |= ScifComplianceLetterLanguage.English;
            _supportedScifComplianceLetterLanguages |= ScifComplianceLetterLanguage.Spanish;
        }
    }

    /// <summary>
    /// Event to request that a parent view close this adjustment screen.
    /// </summary>
    public event EventHandler? CloseRequested;

    /// <summary>
    /// Gets the BinauralBooleanAdjustmentCompositeViewModel for adjusting the fields used to determine whether a client is SCIF-compliant.
    /// </summary>
    public BinauralBooleanAdjustmentCompositeViewModel? IsScifEnabledViewModel
    {
        get => _isScifEnabledViewModel;
        private set => SetProperty(ref _isScifEnabledViewModel, value);
    }

    /// <summary>
    /// Determines whether or not the English version of the SCIF Compliance Letter is available
    /// </summary>
    public bool IsEnglishScifComplianceLetterAvailable => _supportedScifComplianceLetterLanguages.HasFlag(ScifComplianceLetterLanguage.English);

    /// <summary>
    /// Determines whether or not the Spanish version of the SCIF Compliance Letter is available
    /// </summary>
    public bool IsSpanishScifComplianceLetterAvailable => _supportedScifComplianceLetterLanguages.HasFlag(ScifComplianceLetterLanguage.Spanish);
    /// <summary>
    /// Determines whether or not SCIF toggling is available.  This is not available for OTC devices.
    /// </summary>
    public bool IsScifToggleAvailable
    {
        // True when no instrument has the OTC source, which includes the case of an empty
        // instrument list.
        get => !Instruments.Any(fi => fi.Source == FittingInstrumentSource.OTC);
    }

    /// <summary>
    /// Gets the command for the OK button on the SCIF Compliance Letter
    /// </summary>
    public ICommand OkCommand { get; private set; }

    /// <summary>
    /// Gets the command for opening up the SCIF Compliance Letter in the default application
    /// </summary>
    public ICommand ScifComplianceLetterCommand { get; protected set; }

    /// <summary>
    /// Serial number of the CROS transmitter, needed when there is no instrument connected for that side
    /// </summary>
    public string? CrosTransmitterSerialNumber { get; set; }


    /// <summary>
    /// Exports the SCIF Compliance Letter
    /// </summary>
    /// <param name="parameter">ScifComplianceLetterLaguage</param>
    private void ExecuteScifComplianceLetterCommand(object? parameter)
    {
        // The busy cursor is shown for the whole export and is restored when the using block is
        // disposed, even if an exception is thrown.
        using (ApplicationCursorManager.SetDisposableCursor(CursorType.Busy))
        {
            if (parameter is ScifComplianceLetterLanguage scifComplianceLetterLanguage)
            {
                // On failure the out value still holds the path that was checked, and the else
                // branch puts it in the error message.
                if (TryGetScifComplianceLetterPath(scifComplianceLetterLanguage, out string scifComplianceLetterPath))
                {
                    // The result is discarded on purpose: if filling fails, the out path falls
                    // back to the original template, so the unfilled letter is opened instead.
                    _ = TryAutoFillComplianceLetter(scifComplianceLetterLanguage, scifComplianceLetterPath, out scifComplianceLetterPath);

                    // The callback can run more than once. The first failure is logged as a
                    // warning and every later one as an error, which matches the fallback to the
                    // RunAs dialog.
                    bool isFirstException = true;
                    ProcessHelper.StartProcessWithRunAsFallback(scifComplianceLetterPath, null, (Exception ex) =>
                    {
                        if (isFirstException)
                        {
                            BasicLogManager.GetLogger(GetType()).Warn("Unable to open file; probably no application associated with PDF", ex);
                            isFirstException = false;
                        }
                        else
                        {
                            BasicLogManager.GetLogger(GetType()).Error("Unable to start RunAs dialog", ex);
                        }
                    });
                }
                else
                {
                    // The message is the translated failure text followed by the missing file's
                    // path on the next line.
                    StringBuilder sb = new StringBuilder();
                    _ = sb.Append(UITranslator.GetString(FittingUICouldntLaunchScifComplianceLetter));
                    _ = sb.Append(System.Environment.NewLine);
                    _ = sb.Append(scifComplianceLetterPath);

                    string title = UITranslator.GetString(FittingUISCIFComplianceLetter);
                    _ = SimpleCustomWpfMessageBox.Show(sb.ToString(), title, global::Shared.Framework.MVVM.MessageBoxButtons.OK, CustomMessageBoxIcon.Critical);
                }
            }
        }
    }

    private bool TryAutoFillComplianceLetter(ScifComplianceLetterLanguage language, string originalScifComplianceLetterPath, out string modifiedComplianceLetterPath)
    {
        try
        {
            using PdfDocument originalScifComplianceLetter = PdfReader.Open(originalScifComplianceLetterPath);
            // Only the first page of the template is written on.
            PdfPage page = originalScifComplianceLetter.Pages[0];
            using XGraphics scifGraphics = XGraphics.FromPdfPage(page);
            XFont fieldFont = new XFont("Segoe UI", 12, XFontStyleEx.Regular);
            // A smaller font is used for the combined right/left product line.
            XFont aidFont = new XFont("Segoe UI", 10, XFontStyleEx.Regular);

            // The date is formatted with the current culture's short date pattern.
            string currentDate = DateTime.Now.Date.ToShortDateString();
            // Each rectangle starts at the field's position in points from the top-left corner and
            // is as large as the page, so the text is anchored at that point and not clipped.
            scifGraphics.DrawString(currentDate, fieldFont, XBrushes.Black, new XRect(70, 178, page.Width.Point, page.Height.Point), XStringFormats.TopLeft);

            var aidInformation = GetAidInformation();
            // One product name is drawn when only one side is supported or when both sides have
            // the same name. The right side's name is used if the right side is included,
            // otherwise the left's. For example, two aids both named "X RIC" print "X RIC" once.
            if (aidInformation.SupportedSide.IsSingleSide() || aidInformation.Right.DisplayName.Equals(aidInformation.Left.DisplayName))
            {
                scifGraphics.DrawString(
                    aidInformation.SupportedSide.IsSideIncluded(FittingSide.Right) ? aidInformation.Right.DisplayName : aidInformation.Left.DisplayName,
                    fieldFont,
                    XBrushes.Black,
                    new XRect(50, 339, page.Width.Point, page.Height.Point),
                    XStringFormats.TopLeft);
            }
            else
            {
                // Labels come from the device guide translator in the letter's language, which
                // gives a line like "Right: A, Left: B". This call leaves the translator set to
                // that language.
                string lang = language == ScifComplianceLetterLanguage.Spanish ? "es" : "en";
                DeviceGuideTranslator.SetTranslatorContext(TranslationContext.CurrentTargetAudience, lang);
                string rightLabel = DeviceGuideTranslator.GetString(DeviceGuide_Right);
                string leftLabel = DeviceGuideTranslator.GetString(DeviceGuide_Left);
                string rightLeftInformation = FormattableString.CurrentCulture($"{rightLabel}: {aidInformation.Right.DisplayName}, {leftLabel}: {aidInformation.Left.DisplayName}");
                scifGraphics.DrawString(
                    rightLeftInformation,
                    aidFont,
                    XBrushes.Black,
                    new XRect(48, 340, page.Width.Point, page.Height.Point),
                    XStringFormats.TopLeft);
            }

            // Without a current client the name field is left blank.
            if (OfficeSystemRoot.Instance.HasCurrentClient)
            {
                var client = OfficeSystemRoot.Instance.CurrentClient;

                scifGraphics.DrawString(
                    client.FullName,
                    fieldFont,
                    XBrushes.Black,
                    new XRect(50, 383, page.Width.Point, page.Height.Point),
                    XStringFormats.TopLeft);
            }

            // Each serial number goes on its own row, the right side's above the left side's, and
            // only for sides that are included.
            if (aidInformation.SupportedSide.IsSideIncluded(FittingSide.Right))
            {
                scifGraphics.DrawString(
                    aidInformation.Right.SerialNumber,
                    fieldFont,
                    XBrushes.Black,
                    new XRect(50, 426, page.Width.Point, page.Height.Point),
                    XStringFormats.TopLeft);
            }

            if (aidInformation.SupportedSide.IsSideIncluded(FittingSide.Left))
            {
                scifGraphics.DrawString(
                    aidInformation.Left.SerialNumber,
                    fieldFont,
                    XBrushes.Black,
                    new XRect(50, 470, page.Width.Point, page.Height.Point),
                    XStringFormats.TopLeft);
            }

            // Using the tick count in the name gives a new temp file for each export, and the
            // template in the config folder is never overwritten.
            string complianceName = FormattableString.Invariant($"SCIF Form_{DateTime.Now.Ticks}.pdf");
            string complianceLetterPath = Path.Combine(Path.GetTempPath(), complianceName);
            originalScifComplianceLetter.Save(complianceLetterPath);
            modifiedComplianceLetterPath = complianceLetterPath;
            return true;
        }
        catch (Exception e)
        {
            // Any failure, such as a missing page or an unreadable PDF, is logged, and the caller
            // gets the untouched template path.
            BasicLogManager.GetLogger(GetType()).Error("An error occurred when updating the SCIF PDF", e);
            modifiedComplianceLetterPath = originalScifComplianceLetterPath;
            return false;
        }
    }

    /// <summary>
    /// Value-type record holding the per-side fields drawn on the letter.
    /// </summary>
    private record struct BasicAidInfo(string DisplayName, string SerialNumber);

    private IReadOnlyPair<BasicAidInfo> GetAidInformation()
    {
        var result = new Pair<BasicAidInfo>();

        // Builds "product name + style name" for each supported instrument. The SCIF flag passed
        // to the name lookup is always false here.
        foreach (var instrument in SupportedInstruments)
        {
            var isDemoUnit = instrument.VirtualHearingAid.GetComponent<PRINOZO.VirtualFitting.Features.FittingConfiguration.IFittingConfigurationFeature>().IsDemoUnit.GetValueOrDefault();
            var marketedHearingAidConfiguration = NGDataUtils.GetMarketedConfiguration(instrument.MarketedHearingAidController.MarketedHearingAidConfigurationKey);
            var fitDepth = instrument.VirtualHearingAid.GetFitDepth();
            var marketedStyleName = NGTranslationUtils.GetMarketedStyleName(marketedHearingAidConfiguration, fitDepth);
            var displayName = FormattableString.Invariant($"{NGTranslationUtils.GetMarketedProductName(marketedHearingAidConfiguration, isDemoUnit, false)} {marketedStyleName}");
            // A missing serial number becomes an empty string, so an empty field is drawn.
            var serialNumber = instrument.SerialNumber ?? string.Empty;

            result[instrument.Side] = new BasicAidInfo(displayName, serialNumber);

            bool isCrosTransmitter = instrument.CrosDeviceType == CrosDeviceType.Transmitter;
            // A CROS transmitter also fills the opposite side with the same display name and the
            // entered transmitter serial number. If an instrument for that side is processed
            // later, its entry replaces this one.
            if (isCrosTransmitter && !string.IsNullOrEmpty(CrosTransmitterSerialNumber))
            {
                result[instrument.Side.OtherSide()] = new BasicAidInfo(displayName, CrosTransmitterSerialNumber);
            }
        }

        return result;
    }

    /// <inheritdoc/>
    protected override void RefreshAdjustmentViewModels()
    {
        // The base adjustments are refreshed first, then the SCIF adjustment. Assigning through
        // the property setter raises the change notification for the view.
        base.RefreshAdjustmentViewModels();

        // GetIsScifEnabledAdjustment supplies the adjustment data for each instrument, and the
        // factory builds the composite view model from it.
        IsScifEnabledViewModel = RefreshAdjustmentViewModel(IsScifEnabledViewModel, new ClearBleBondsAndAccessoryAssociationsBooleanAdjustmentViewModelFactory(FittingDataManager), GetIsScifEnabledAdjustment);
    }

    /// <summary>
    /// Gets the IsScifEnabled adjustment info for the given fitting instrument.
    /// </summary>
    private AdjustmentInfo<bool> GetIsScifEnabledAdjustment(IFittingInstrument fittingInstrument) =>
        CreateAdjustmentInfo(fittingInstrument.VirtualHearingAid.GetComponent<PRINOZO.VirtualFitting.Features.FittingConfiguration.IFittingConfigurationFeature>().IsScifEnabled,
                             string.Empty,
                             CreateSessionNotesAdjustmentDetails(SessionNotesAdjustment.ClientHasDocumentationPermittingSecondaryUseOfDevice));

    /// <summary>
    /// Retrieves the path of a SCIF compliance letter.
    /// </summary>
    /// <param name="scifComplianceLetterLanguage">The language for which to retrieve a SCIF compliance letter.</param>
    /// <param name="scifComplianceLetterPath">The path of the requested file, or an error message.</param>
    /// <returns><b>true</b> if the file exists; otherwise <b>false</b>.</returns>
    private bool TryGetScifComplianceLetterPath(ScifComplianceLetterLanguage scifComplianceLetterLanguage, out string scifComplianceLetterPath)
    {
        // The path starts as the letter folder under the config path. A language value that
        // matches neither case, such as both flags combined, leaves the path pointing at that
        // folder.
        scifComplianceLetterPath = Path.Combine(AppPathManager.ConfigPath, _scifComplianceLetterBasePath);

        switch (scifComplianceLetterLanguage)
        {
            case ScifComplianceLetterLanguage.English:
                scifComplianceLetterPath = Path.Combine(scifComplianceLetterPath, EnglishScifComplianceLetter);
                break;
            case ScifComplianceLetterLanguage.Spanish:
                scifComplianceLetterPath = Path.Combine(scifComplianceLetterPath, SpanishScifComplianceLetter);
                break;
        }

        // File.Exists returns false for a directory, so an unmatched language fails here and the
        // folder path ends up in the error message.
        return File.Exists(scifComplianceLetterPath);
    }
}
