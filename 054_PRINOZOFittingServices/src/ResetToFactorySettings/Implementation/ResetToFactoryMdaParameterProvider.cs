/*
 * Builds the MDA values to write when a device is reset to factory settings, and the list of MDA
 * parameters that the reset must leave untouched. A flag fixed at construction picks one of two
 * paths. The Piccolo path uses typed Mda identifiers and takes defaults from an IMdaDefaults
 * source. The other path uses parameter names as strings and asks the device access for defaults.
 * GetDefaultMdaParameters sends its parameter list through the two Remove helpers, which call
 * GetMdaParametersToBePreserved, so any parameter on that list is left out of the defaults that
 * are returned.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Common.Extensions.System;
using PRINOZO.FCP.Parameters.Interfaces;
using PRINOZO.TeldeLia.Definition.ProductStructures;
using PRINOZO.TeldeLia.Parameters.ManufacturerDataArea;

namespace PRINOZO.Fitting.Services.ResetToFactorySettings.Implementation {
  public class ResetToFactoryMdaParameterProvider : IResetToFactoryMdaParameterProvider {
    private readonly bool _isPiccolo;
    /// <summary>
    /// Null when the one-argument constructor is used; GetMdaDefaultsProvider then falls back to
    /// MdaDefaults.Common.
    /// </summary>
    private readonly IMdaDefaults _piccoloMdaDefaultsOverride;

    public ResetToFactoryMdaParameterProvider(bool isPiccolo) {
      _isPiccolo = isPiccolo;
    }

    /// <summary>
    /// Chains to the flag-only constructor first, then checks the provider with ThrowIfNull before
    /// storing it as the override.
    /// </summary>
    public ResetToFactoryMdaParameterProvider(bool isPiccolo, IMdaDefaults mdaDefaultsProvider) 
      : this(isPiccolo) => _piccoloMdaDefaultsOverride = mdaDefaultsProvider.ThrowIfNull(nameof(mdaDefaultsProvider));


    /// <summary>
    /// On the non-Piccolo path the identifier is built from its string name, the same spelling used
    /// in the string-based preserve list.
    /// </summary>
    public ParameterIdentifier IsResetSettingsInProgress => _isPiccolo ? Mda.IsResetSettingsInProgress : new ParameterIdentifier("MDA_IsResetSettingsInProgress");

    /// <summary>
    /// Reads Mda.IsScifAllowed on both paths; if the read throws for any reason, the value from the
    /// defaults provider is returned instead.
    /// </summary>
    public bool GetIsScifAllowedValue(IDigitalParameterAccess digitalParameterAccess) {
      try {
        return digitalParameterAccess.ReadValue<bool>(Mda.IsScifAllowed);
      } catch {
        return GetMdaDefaultsProvider().IsScifAllowed;
      }
    }

    public DigitalInstrumentValues GetDefaultMdaParameters(ShellCode shellCode, IDigitalParameterAccess digitalParameterAccess) {
      ProductType productType = shellCode.ToProductType();

      if (_isPiccolo) {
        // The full Mda identifier list is copied into a list and then trimmed, so preserved
        // parameters, FittingFormula and MemoryEnvironments never receive default values.
        IList<ParameterIdentifier> parameterNames = Mda.ParameterIdentifiers.AsList().Map(parameters => RemovePiccoloMdaParametersThatNeedToBePreserved(parameters, shellCode));
        var mdaDefaults = new DigitalInstrumentValues();
        IMdaDefaults mdaDefaultsProvider = GetMdaDefaultsProvider();
        // Every remaining parameter gets a value from the provider; the device's own defaults are
        // not consulted on this path.
        foreach (ParameterIdentifier parameter in parameterNames) {
          mdaDefaults.Add(parameter, mdaDefaultsProvider.GetDefaultValue(parameter));
        }
        return mdaDefaults;
      }

      // Parameter names come from the device, preserved names and memory-environment names are
      // removed, and the rest are wrapped as identifiers.
      IEnumerable<ParameterIdentifier> allParameterNames =
        MdaSsi.GetFittingMdaParameters(digitalParameterAccess).AsList().Map(parameters => RemoveSsiMdaParametersThatNeedToBePreserved(parameters, shellCode))
        .Select(p => new ParameterIdentifier(p));
      object defaultValue;
      var result = new DigitalInstrumentValues();
      foreach (ParameterIdentifier parameterName in allParameterNames) {
        // Parameters with no device default are skipped without error, so the result can have
        // fewer entries than allParameterNames.
        if (digitalParameterAccess.TryGetDefaultValue(parameterName, out defaultValue)) {
          result.Add(parameterName, defaultValue);
        }
      }
      return result;
    }

    private IMdaDefaults GetMdaDefaultsProvider() => _piccoloMdaDefaultsOverride ?? MdaDefaults.Common;

    public IReadOnlyList<ParameterIdentifier> GetMdaParametersToBePreserved(ShellCode shellCode) {
      // Only ProductType.ITC sets this flag, so every other product type takes the larger preserve
      // list.
      bool isNonRicProductType = shellCode.ToProductType() == ProductType.ITC;
      var mdaParametersToBePreserved = new List<ParameterIdentifier>();
      if (_isPiccolo) {
        // For ITC shell codes the earpiece, earbud and vent ids are kept, plus either the BTE tube
        // and connector ids or the receiver type, depending on whether shellCode is BTE.
        if (isNonRicProductType) {
          mdaParametersToBePreserved.Add(Mda.EarpieceId);
          mdaParametersToBePreserved.Add(Mda.EarbudId);
          mdaParametersToBePreserved.Add(Mda.VentId);
          if (shellCode == ShellCode.BTE) {
            mdaParametersToBePreserved.Add(Mda.BteTubeSizeId);
            mdaParametersToBePreserved.Add(Mda.BteConnectorId);
          } else {
            mdaParametersToBePreserved.Add(Mda.RicReceiverType);
          }
        } else {
          // For other product types, patient name, audiogram thresholds with their sources,
          // coupling ids and fit depth are kept through the reset.
          mdaParametersToBePreserved.Add(Mda.PatientName);
          mdaParametersToBePreserved.Add(Mda.AirConductionThresholds);
          mdaParametersToBePreserved.Add(Mda.AirConductionNoResponses);
          mdaParametersToBePreserved.Add(Mda.AudiogramAclSource);
          mdaParametersToBePreserved.Add(Mda.BoneConductionNoResponses);
          mdaParametersToBePreserved.Add(Mda.BoneConductionThresholds);
          mdaParametersToBePreserved.Add(Mda.AudiogramBclSource);
          mdaParametersToBePreserved.Add(Mda.UncomfortableThresholds);
          mdaParametersToBePreserved.Add(Mda.AudiogramUclSource);
          mdaParametersToBePreserved.Add(Mda.EarpieceId);
          mdaParametersToBePreserved.Add(Mda.EarbudId);
          mdaParametersToBePreserved.Add(Mda.VentId);
          mdaParametersToBePreserved.Add(Mda.BteTubeSizeId);
          mdaParametersToBePreserved.Add(Mda.BteConnectorId);
          mdaParametersToBePreserved.Add(Mda.FitDepth);
        }
        // Added on every Piccolo path, so these identity, branding and state values are always
        // excluded from the defaults that get written.
        mdaParametersToBePreserved.Add(Mda.IsResetSettingsInProgress);
        mdaParametersToBePreserved.Add(Mda.HearingAidConfigurationId);
        mdaParametersToBePreserved.Add(Mda.MasterMarketingLineId);
        mdaParametersToBePreserved.Add(Mda.CatalogId);
        mdaParametersToBePreserved.Add(Mda.ManufacturingState);
        mdaParametersToBePreserved.Add(Mda.IsBrandedBySuite);
        mdaParametersToBePreserved.Add(Mda.BrandTime);
        mdaParametersToBePreserved.Add(Mda.AllowedToBeReadByAnyZenrovioInspire);
        mdaParametersToBePreserved.Add(Mda.IsDemoUnit);
        mdaParametersToBePreserved.Add(Mda.IsScifAllowed);
        mdaParametersToBePreserved.Add(Mda.IsScifEnabled);
        mdaParametersToBePreserved.Add(Mda.ManufacturingVariationPackageId);
      } else {
        // On the string path the patient and audiogram entries are kept only when the product type
        // is not ITC; for ITC only the reset-in-progress flag is kept.
        if (!isNonRicProductType) {
          mdaParametersToBePreserved.Add(new ParameterIdentifier("MDA_VentID"));
          mdaParametersToBePreserved.Add(new ParameterIdentifier("MDA_PatientName"));
          mdaParametersToBePreserved.Add(new ParameterIdentifier("MDA_IsRightSideAid"));
          mdaParametersToBePreserved.Add(new ParameterIdentifier("MDA_AirConductionThresholds"));
          mdaParametersToBePreserved.Add(new ParameterIdentifier("MDA_AirConductionThresholdPointTypes"));
          mdaParametersToBePreserved.Add(new ParameterIdentifier("MDA_AirConductionThresholdSource"));
          mdaParametersToBePreserved.Add(new ParameterIdentifier("MDA_BoneConductionThresholdPointTypes"));
          mdaParametersToBePreserved.Add(new ParameterIdentifier("MDA_BoneConductionThresholds"));
          mdaParametersToBePreserved.Add(new ParameterIdentifier("MDA_BoneConductionThresholdSource"));
          mdaParametersToBePreserved.Add(new ParameterIdentifier("MDA_UncomfortableLoudnessLevels"));
          mdaParametersToBePreserved.Add(new ParameterIdentifier("MDA_UncomfortableLoudnessLevelSource"));
          mdaParametersToBePreserved.Add(new ParameterIdentifier("MDA_FirstTargetMatchAppliedToMemorySix"));
        }
        mdaParametersToBePreserved.Add(new ParameterIdentifier("MDA_IsResetSettingsInProgress"));
      }
      return mdaParametersToBePreserved;
    }

    /// <summary>
    /// Changes the list it is given in place and returns it. List.Remove drops only the first match
    /// and does nothing when the item is absent.
    /// </summary>
    private IList<ParameterIdentifier> RemovePiccoloMdaParametersThatNeedToBePreserved(List<ParameterIdentifier> parameterNames, ShellCode shellCode) {
      List<ParameterIdentifier> mdaParametersToBePreserved = GetMdaParametersToBePreserved(shellCode).ToList();
      // FittingFormula is excluded from the Piccolo defaults but is not part of the public
      // preserve list.
      mdaParametersToBePreserved.Add(Mda.FittingFormula);
      foreach (ParameterIdentifier parameterToBePreserved in mdaParametersToBePreserved) {
        parameterNames.Remove(parameterToBePreserved);
      }
      parameterNames.Remove(Mda.MemoryEnvironments);
      return parameterNames;
    }

    private IList<string> RemoveSsiMdaParametersThatNeedToBePreserved(List<string> fittingMdaParameterNames, ShellCode shellCode) {
      foreach (ParameterIdentifier parameterToBePreserved in GetMdaParametersToBePreserved(shellCode)) {
        fittingMdaParameterNames.Remove(parameterToBePreserved.Name);
      }

      // Uses a substring match, so every name containing this text is removed, not only an exact
      // name.
      fittingMdaParameterNames.RemoveAll(n => n.Contains("MDA_MemoryEnvironment"));
      return fittingMdaParameterNames;
    }
  }
}
