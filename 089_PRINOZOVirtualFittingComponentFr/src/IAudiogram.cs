namespace PRINOZO.VirtualFitting.ComponentFramework.Data
{
    /// <summary>
    /// The threshold and discomfort spectra of one ear's audiogram; a spectrum that was not measured is null.
    /// </summary>
    public interface IAudiogram
    {
        AudiogramSpectrum AirConductionThresholds { get; }

        AudiogramSpectrum BoneConductionThresholds { get; }

        AudiogramSpectrum UncomfortableLevel { get; }
    }
}
