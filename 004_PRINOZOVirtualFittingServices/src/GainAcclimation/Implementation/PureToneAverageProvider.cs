/*
 * Returns the four-point pure-tone average of the air-conduction thresholds from the audiogram of
 * the side currently chosen in the fitting configuration.
 */
using PRINOZO.VirtualFitting.Features.FittingConfiguration;
using PRINOZO.VirtualFitting.Features.PatientInfo;
using PRINOZO.Common.Extensions.System;
using PRINOZO.VirtualFitting.ComponentFramework.Data;

namespace PRINOZO.VirtualFitting.Services.GainAcclimation.Implementation
{
  public class PureToneAverageProvider : IPureToneAverageProvider
  {
    #region Private Fields
    private IPatientInformationFeature _patientInformation;
    private IFittingConfigurationFeature _fittingConfiguration;
    #endregion Private Fields

    #region Constructors
    public PureToneAverageProvider(IPatientInformationFeature patientInformation, IFittingConfigurationFeature fittingConfiguration)
    {
      _patientInformation = patientInformation.ThrowIfNull(nameof(patientInformation));
      _fittingConfiguration = fittingConfiguration.ThrowIfNull(nameof(fittingConfiguration));
      // Checks the Side adjustment at construction, so GetPureToneAverage can read its position
      // without a null check.
      fittingConfiguration.Side.ThrowIfNull(nameof(fittingConfiguration.Side));
    }
    #endregion Constructors

    #region IPureToneAverageProvider
    /// <summary>
    /// The side is read on every call, so a later side change is reflected at once.
    /// </summary>
    public double GetPureToneAverage()
    {
      var side = _fittingConfiguration.Side.Position.AsEnum();
      return _patientInformation.GetAudiogramForSide(side).AirConductionThresholds.GetFourPointPureToneAverage();
    }
    #endregion
  }
}
