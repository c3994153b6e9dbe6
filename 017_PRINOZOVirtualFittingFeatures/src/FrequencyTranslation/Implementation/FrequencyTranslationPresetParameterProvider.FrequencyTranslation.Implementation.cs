namespace PRINOZO.VirtualFitting.Features.FrequencyTranslation.Implementation
{
  using System;
  using System.Collections.Generic;

  using PRINOZO.Common.Extensions.System;
  using PRINOZO.VirtualFitting.Features.Framework.ParameterValueProviders;

  /// <summary>
  /// Class that provides parameters based on preset
  /// </summary>
  public class FrequencyTranslationPresetParameterProvider : IFrequencyTranslationPresetParameterProvider
  {
    /// <summary>
    /// Read-write access to the three device parameters of one preset.
    /// </summary>
    private readonly IParameterValueProvider<double>                      _kneeFrequencyParameterValueProvider;
    private readonly IParameterValueProvider<double>                      _warpingRatioParameterValueProvider;
    private readonly IParameterValueProvider<IReadOnlyList<double>>       _splittingFilterGainParameterValueProvider;

    /// <summary>
    /// Initializes a new instance of the <see cref="FrequencyTranslationPresetParameterProvider"/> class.
    /// </summary>
    /// <param name="parameterIdentifierProvider">parameter identifier provider</param>
    /// <param name="parameterValueProviderFactory">Parameter value provider factory</param>
    public FrequencyTranslationPresetParameterProvider(
      IFrequencyTranslationParameterIdentifierProvider parameterIdentifierProvider,
      IParameterValueProviderFactory parameterValueProviderFactory)
    {
      parameterIdentifierProvider.ThrowIfNull("parameterIdentifierProvider");
      parameterValueProviderFactory.ThrowIfNull("parameterValueProviderFactory");

      _kneeFrequencyParameterValueProvider = parameterValueProviderFactory
        .CreateParameterValueProvider<double>(
        parameterIdentifierProvider.KneeFrequencyParameter,
        ParameterPermission.ReadWrite,
        false);

      _warpingRatioParameterValueProvider = parameterValueProviderFactory
        .CreateParameterValueProvider<double>(
        parameterIdentifierProvider.WarpingRatioParameter,
        ParameterPermission.ReadWrite,
        false);

      this._splittingFilterGainParameterValueProvider = parameterValueProviderFactory
        .CreateParameterValueProvider<IReadOnlyList<double>>(
        parameterIdentifierProvider.SplittingFilterGainParameter,
        ParameterPermission.ReadWrite,
        false);

      // A change to any of the three parameters raises the same single event. Setting all three in
      // turn therefore raises it three times.
      _splittingFilterGainParameterValueProvider.ParameterValueChanged += FrequencyTranslationPresetParameterProviderValueChanged;
      _warpingRatioParameterValueProvider.ParameterValueChanged += FrequencyTranslationPresetParameterProviderValueChanged;
      _kneeFrequencyParameterValueProvider.ParameterValueChanged += FrequencyTranslationPresetParameterProviderValueChanged;
    }

    public event EventHandler FrequencyTranslationPresetParameterValueChanged;

    /// <summary>
    /// Sets or retrieves the parameter value for KneeFrequency based on the preset
    /// </summary>
    public double KneeFrequency
    {
      // Reads and writes go straight through to the parameter value provider; nothing is cached
      // here.
      get { return this._kneeFrequencyParameterValueProvider.ParameterValue; }
      set { this._kneeFrequencyParameterValueProvider.ParameterValue = value; }
    }

    /// <summary>
    /// Sets or retrieves the parameter value for Warping Ratio based on the preset
    /// </summary>
    public double WarpingRatio
    {
      get { return this._warpingRatioParameterValueProvider.ParameterValue; }
      set { this._warpingRatioParameterValueProvider.ParameterValue = value; }
    }

    /// <summary>
    /// Sets or retrieves the parameter value for Bandwidth Gain Values based on the preset
    /// </summary>
    public IReadOnlyList<double> SplittingFilterGainValues
    {
      // The list as the device holds it. Its length and index meaning must match the splitter
      // data's vectors and FilterGainsIndex.
      get { return this._splittingFilterGainParameterValueProvider.ParameterValue; }
      set { this._splittingFilterGainParameterValueProvider.ParameterValue = value; }
    }

    /// <summary> 
    /// Method to call to notify Preset providers that they should update their position based on the values
    /// <seealso cref="IFrequencyTranslationPresetParameterProvider.FrequencyTranslationPresetParameterValueChanged"/>
    /// </summary>
    private void FrequencyTranslationPresetParameterProviderValueChanged(object sender, ParameterValueChangedEventArgs e)
    {
      // The event carries no detail, so listeners must re-read all three values themselves.
      this.FrequencyTranslationPresetParameterValueChanged?.Invoke(this, EventArgs.Empty);
    }
  }
}
