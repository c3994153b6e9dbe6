using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.VirtualFitting.ComponentFramework.Data;
using PRINOZO.VirtualFitting.Services.Framework;
using System.Collections.Generic;

namespace PRINOZO.VirtualFitting.Services.RealEarModeling.AcousticViewConversion
{
    /// <summary>
    /// Responsible for applying the bias between simulated targets and Real Ear targets
    /// and modeled output and Real Ear output.
    /// </summary>
    public interface IAcousticViewConversionService : IStatelessVirtualFittingService
    {
        /// <summary>
        /// Convert a fitting spectrum to real ear aided response.
        /// </summary>
        /// <param name="fittingSpectrum"></param>
        /// <param name="fittingFormulaName"></param>
        /// <param name="isNonAcousticInput"> True if the fitting spectrum is from a non acoustic source (HAIC, or chart manipulation) </param>
        /// <param name="spectrumCalculation"> This should be used if the fitting spectrum has detailed information associated with it </param>
        /// <returns></returns>
        FittingSpectrum ConvertToRealEarAidedResponse(
            FittingSpectrum fittingSpectrum,
            FittingFormulaName fittingFormulaName, 
            bool isNonAcousticInput = false,
            ISpectrumCalculation spectrumCalculation = null);

        /// <summary>
        /// Convert a fitting spectrum to real ear insertion gain.
        /// </summary>
        /// <param name="fittingSpectrum"></param>
        /// <param name="fittingFormulaName"></param>
        /// <param name="isNonAcousticInput"> True if the fitting spectrum is from a non acoustic source (HAIC, or chart manipulation) </param>
        /// <param name="spectrumCalculation"> This should be used if the fitting spectrum has detailed information associated with it </param>
        /// <returns></returns>
        FittingSpectrum ConvertToRealEarInsertionGain(
            FittingSpectrum fittingSpectrum,
            FittingFormulaName fittingFormulaName, 
            bool isNonAcousticInput = false,
            ISpectrumCalculation spectrumCalculation = null);

        /// <summary>
        /// Convert a fitting spectrum to two cc simulator response.
        /// </summary>
        /// <param name="fittingSpectrum"></param>
        /// <param name="fittingFormulaName"></param>
        /// <param name="isNonAcousticInput"> True if the fitting spectrum is from a non acoustic source (HAIC, or chart manipulation) </param>
        /// <param name="spectrumCalculation"> This should be used if the fitting spectrum has detailed information associated with it </param>
        /// <returns></returns>
        FittingSpectrum ConvertToTwoCCResponse(
            FittingSpectrum fittingSpectrum,
            FittingFormulaName fittingFormulaName, 
            bool isNonAcousticInput = false,
            ISpectrumCalculation spectrumCalculation = null);

        /// <summary>
        /// Convert a fitting spectrum to two cc simulator gain.
        /// </summary>
        /// <param name="fittingSpectrum"></param>
        /// <param name="fittingFormulaName"></param>
        /// <param name="isNonAcousticInput"> True if the fitting spectrum is from a non acoustic source (HAIC, or chart manipulation) </param>
        /// <param name="spectrumCalculation"> This should be used if the fitting spectrum has detailed information associated with it </param>
        /// <returns></returns>
        FittingSpectrum ConvertToTwoCCGain(
            FittingSpectrum fittingSpectrum,
            FittingFormulaName fittingFormulaName, 
            bool isNonAcousticInput = false,
            ISpectrumCalculation spectrumCalculation = null);

        /// <summary>
        /// Convert the given fittingSpectrum to acoustic views consisting of 2cc gain/response, or real ear gain/response.
        /// </summary>
        /// <param name="sourceFittingSpectrum"></param>
        /// <param name="targetCouplerMode"></param>
        /// <param name="targetLevelUnit"></param>
        /// <param name="fittingFormulaName"></param>
        /// <param name="isNonAcousticInput"> True if the fitting spectrum is from a non acoustic source (HAIC, or chart manipulation) </param>
        /// <param name="spectrumCalculation"> This should be used if the fitting spectrum has detailed information associated with it </param>
        /// <returns></returns>
        FittingSpectrum ConvertToAcousticView(
            FittingSpectrum sourceFittingSpectrum, 
            CouplerMode targetCouplerMode, 
            LevelUnit targetLevelUnit,
            FittingFormulaName fittingFormulaName, 
            bool isNonAcousticInput = false,
            ISpectrumCalculation spectrumCalculation = null);

        /// <summary>
        /// Convert all of the acoustic view responses in target to make them available for the given coupler mode must of the 
        /// AcousticViewConversionService API's take FittingSpectrum as input because they are converting from one acoustic view to another.
        /// The two main conversions that this method is responsible for are:
        /// 
        ///     1) Simulator responses and gains to real ear responses and gains.
        ///     2) Insertion responses and gains to 2cc responses and gains.
        /// </summary>
        /// <param name="target"></param>
        /// <param name="targetCouplerMode"></param>
        /// <param name="targetLevelUnit"></param>
        /// <param name="spectrumCalculations"></param>
        /// <returns></returns>
        ITarget ConvertTarget(
            ITarget target,
            CouplerMode targetCouplerMode,
            LevelUnit targetLevelUnit,
            IReadOnlyDictionary<InputLevelCategory, ISpectrumCalculation> spectrumCalculations = null);

        /// <summary>
        /// Get the RECD for this hearing aid.
        /// </summary>
        /// <param name="outputDefinition"></param>
        /// <param name="fittingFormulaName"></param>
        /// <param name="spectrumCalculation"> If this hearing aid is using the detailed calculation then provide the spectrum calculation </param>
        /// <returns></returns>
        Spectrum GetRealEarCouplerDifferenceForHearingAid(
            SpectrumDefinition outputDefinition,
            FittingFormulaName fittingFormulaName, 
            ISpectrumCalculation spectrumCalculation = null);

        /// <summary>
        /// Gets the RECD VF would use when using an acoustic based RECD for insert hearing aids.
        /// </summary>
        /// <returns></returns>
        Spectrum GetInsertRealEarCouplerDifference(SpectrumDefinition outputDefinition, FittingFormulaName fittingFormulaName);

        /// <summary>
        /// Will always return the coupler averaged RECD for the given hearing aid no matter what the hearing aids output mode is.
        /// </summary>
        /// <param name="outputDefinition"></param>
        /// <param name="fittingFormulaName"></param>
        /// <param name="spectrumCalculation"></param>
        /// <returns></returns>
        Spectrum GetAverageRealEarCouplerDifferenceForHearingAid(
            SpectrumDefinition outputDefinition, 
            FittingFormulaName fittingFormulaName, 
            ISpectrumCalculation spectrumCalculation = null);

        /// <summary>
        /// Returns an RECD taken from the TALNOMEX-based acoustic model, selected by model version
        /// number and index.
        /// </summary>
        Spectrum GetTalnomexModeledRealEarCouplerDifferenceForHearingAid(
            int talnomexBasedAcousticModelingVersionNumber,
            int talnomexBasedAcousticModelingIndex);

        /// <summary>
        /// Gets the coupler average RECD for an insert HA.
        /// </summary>
        /// <param name="outputDefinition"></param>
        /// <param name="fittingFormulaName"></param>
        /// <returns></returns>
        Spectrum GetAverageInsertRealEarCouplerDifference(
            SpectrumDefinition outputDefinition , 
            FittingFormulaName fittingFormulaName);

        /// <summary>
        /// Gets the real ear unaided gain relevent to the HA and based on the hearing aid architecture.
        /// </summary>
        /// <param name="outputDefinition"></param>
        /// <param name="fittingFormulaName"></param>
        /// <param name="spectrumCalculation"></param>
        /// <returns></returns>
        Spectrum GetRealEarUnaidedGain(
            SpectrumDefinition outputDefinition, 
            FittingFormulaName fittingFormulaName, 
            ISpectrumCalculation spectrumCalculation = null);

        /// <summary>
        /// Gets the averaged real ear unaided gain for this hearing aid.
        /// </summary>
        /// <param name="outputDefinition"></param>
        /// <param name="fittingFormulaName"></param>
        /// <param name="spectrumCalculation"></param>
        /// <returns></returns>
        Spectrum GetAverageRealEarUnaidedGain(
            SpectrumDefinition outputDefinition, 
            FittingFormulaName fittingFormulaName,
            ISpectrumCalculation spectrumCalculation = null);

        /// <summary>
        /// Convert a hearing loss to 2CC SPL.
        /// </summary>
        /// <param name="hearingLoss"></param>
        /// <param name="fittingFormula"></param>
        /// <returns></returns>
        Tone ConvertHearingLossToTwoCCSPL(Tone hearingLoss, FittingFormulaName fittingFormula = null);

        /// <summary>
        /// Convert a twoCCSPL to real ear SPL for audiometer.
        /// </summary>
        /// <param name="inputTwoCcSpl"></param>
        /// <param name="outputDefinition"></param>
        /// <param name="fittingFormula"></param>
        /// <returns></returns>
        Spectrum ConvertTwoCCSPLToRealEarSplForAudiometer(Spectrum inputTwoCcSpl, SpectrumDefinition outputDefinition, FittingFormulaName fittingFormula = null);

        /// <summary>
        /// Get the ventIn spectrum.
        /// </summary>
        /// <param name="outputDefinition"></param>
        /// <param name="useAverageDataOnly"></param>
        /// <returns></returns>
        Spectrum GetVentIn(SpectrumDefinition outputDefinition, bool useAverageDataOnly = false);

        /// <summary>
        /// Get the ventOut spectrum.
        /// </summary>
        /// <param name="outputDefinition"></param>
        /// <param name="useAverageDataOnly"></param>
        /// <returns></returns>
        Spectrum GetVentOut(SpectrumDefinition outputDefinition, bool useAverageDataOnly = false);
    }
}
