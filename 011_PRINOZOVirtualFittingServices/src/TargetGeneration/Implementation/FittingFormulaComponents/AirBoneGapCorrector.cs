using System;
using System.Collections.Generic;
using System.Linq;
using PRINOZO.Common.ComponentFramework;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Common.Extensions.System;
using PRINOZO.Common.Logging;
using PRINOZO.VirtualFitting.ComponentFramework.Data;
using PRINOZO.VirtualFitting.Features.PatientInfo;

namespace PRINOZO.VirtualFitting.Services.TargetGeneration.Implementation.FittingFormulaComponents
{
  /// <summary>
  /// Adds a share of the air-bone gap to each input-level target over the band where the gap is at
  /// least 15 dB. Every early exit returns the input dictionary unchanged.
  /// </summary>
  public class AirBoneGapCorrector: IAirBoneGapCorrector
  {
    private readonly SpectrumDefinition _legacySpectrumDefinition;

    [NeedsDependency] private readonly IPatientInformationFeature _patientInformationFeature;
    private readonly ICategorizedLogger _categorizedLogger;
    /// <summary>
    /// Only gaps of at least this many dB count, both when finding the gap range and when choosing
    /// the points to interpolate between.
    /// </summary>
    private const int _airBoneGapMinimumIndB = 15;

    public AirBoneGapCorrector(SpectrumDefinition legacySpectrumDefinition, Logger logger)
    {
      _legacySpectrumDefinition = legacySpectrumDefinition.ThrowIfNull("legacySpectrumDefinition");
      logger.ThrowIfNull("logger");
      _categorizedLogger = logger.BindCategory(this);
    }

    public IReadOnlyDictionary<int, FittingSpectrum> CreateAirBoneGapCorrectedTarget(IReadOnlyDictionary<int, FittingSpectrum> input, Side side, FittingFormulaName fittingFormula, double airBoneGapPercentage)
    {
      //Step 1: Get air and bone thresholds and return the target as is if either is missing, empty or does not contain frequencies between 500 and 4000.
      var audiogram = _patientInformationFeature.GetAudiogramForSide(side);
      // Bone thresholds must have usable points at 500, 1000, 2000 and 4000 Hz, or the target is
      // returned as is.
      var airConduction = _patientInformationFeature.GetConductionThresholdsPreferringAverage(side, fittingFormula);
      if (input.Count == 0 || audiogram.BoneConductionThresholds == null || airConduction == null 
          || !ValidBoneConductionThresholds(audiogram.BoneConductionThresholds))
      {
        return input;
      }
      var boneConduction = audiogram.BoneConductionThresholds.ToSpectrumExcludingNoResponsePoints();

      //Step 2: Create the AirBoneDifference Spectrum
      var commonFirstFrequencies = airConduction.Frequencies.Intersect(boneConduction.Frequencies);
      // Materialised because the list is read repeatedly and rebuilt after each reshaping of the
      // difference spectrum.
      var commonFrequencies  = commonFirstFrequencies.ToList();
      if (commonFrequencies.Count == 0)
      {
        return input;
      }
        var airBoneDifference = new Spectrum(commonFrequencies.Select(commonFreq => airConduction[commonFreq] - boneConduction[commonFreq]).AsReadOnlyList(), new SpectrumDefinition(commonFrequencies));

      // Runs before the frequencies are taken again because it can insert 250 Hz, which lowers the
      // low end of the legacy range.
      airBoneDifference = Gap500HzValueGreaterThan250HzValueRule(airBoneDifference, commonFrequencies);
      commonFrequencies = airBoneDifference.Frequencies.ToList();
      //Create a spectrum definition with legacy PRINOZO.0 frequencies from the lowest to highest air-bone frequencies
      var lowFreq = commonFrequencies.First();
      var highFreq = commonFrequencies.Last();
      // Keeps only legacy frequencies inside the measured span, so interpolation fills gaps and
      // never extrapolates past the outermost measurements.
      var legacyLimitedSpectrumDefinition = new SpectrumDefinition(_legacySpectrumDefinition.Frequencies.Where(f => f >= lowFreq && f <= highFreq));

      //Interpolate air-bone between and around measured OSM frequencies for a smoother gap.
      airBoneDifference = airBoneDifference.AdaptWithInterpolation(legacyLimitedSpectrumDefinition, InterpolationAlgorithm.Exponential, ExtrapolationMethod.HorizontalExtension);
      commonFrequencies = airBoneDifference.Frequencies.ToList();
      
      //Define the frequency range of the airBoneDifference from range and determine frequencies for the gap.
      var result  = FindRangeOfAirBoneGap(commonFrequencies.AsReadOnlyList(), airBoneDifference.ValuesList);
      // The tuple is read in reverse order here. Item1 is the upper edge of the gap band and Item2
      // the lower edge.
      var highestFrequency = result.Item1;
      var lowestFrequency = result.Item2;
      
      //If the lowest lower frequency is higher than the highest frequency the air bone has no gap and should not be applied to OSM
      if (lowestFrequency > highestFrequency)
      {
        return input;
      }

      //If no gap is present in the target at the OSM frequency, we move the single gap point to the closest OSM frequency.
      
      var freqs = input.First().Value.GetOutputSpectrum().Frequencies.ToArray();
      // A single-point gap that falls between target frequencies would otherwise select no target
      // frequency, so the point is copied to the nearest target frequency.
      if (lowestFrequency == highestFrequency && !freqs.Contains(lowestFrequency))
      {
        // The cast to long avoids int overflow in the subtraction. On a tie in distance, the lower
        // frequency comes first because the target frequencies are in ascending order.
        var closestInputDataFrequency = freqs.OrderBy(v => Math.Abs((long)v - lowestFrequency)).First();

        airBoneDifference = CreateAirBoneDifferenceForSingleGapPoint(commonFrequencies, closestInputDataFrequency, lowestFrequency, airBoneDifference);
        
        // Widens whichever edge the copied point falls outside of, so the band covers both the
        // original point and the copy.
        if (closestInputDataFrequency > lowestFrequency)
        {
          highestFrequency = closestInputDataFrequency;
        }
        else
        {
          lowestFrequency = closestInputDataFrequency;
        }
      }

      //Step 3: Build representative air bone gap
      //Result should be limited to the given range and definition, containing all required frequencies
        var airBoneSpectrumToApplyToTarget = CreateAirBoneGapSpectrumForDefinition(lowestFrequency, 
        highestFrequency, freqs, airBoneDifference);


      //Step 4: Apply air bone gap to target
      return ApplyAirBoneGapToTarget(input, airBoneSpectrumToApplyToTarget, airBoneGapPercentage/100d);
    }

    private static Spectrum CreateAirBoneDifferenceForSingleGapPoint(IList<int> airBoneDifferenceFrequencies, int closestInputDataFrequency, int airBoneFrequency, Spectrum airBoneDifference)
    {
      //If the airBoneDifference already contains the closest inputDataFrequency, we just move the single gap point 
      if (airBoneDifferenceFrequencies.Contains(closestInputDataFrequency))
      {
        // The original point keeps its value. The copy only extends the gap onto the target
        // frequency.
        var airBoneDifferenceIndex = airBoneDifferenceFrequencies.IndexOf(airBoneFrequency);
        var closestInputDataFrequencyIndex = airBoneDifferenceFrequencies.IndexOf(closestInputDataFrequency);
        var reBuildSpectrumValues = airBoneDifference.ValuesList.ToList();
        reBuildSpectrumValues[closestInputDataFrequencyIndex] = airBoneDifference[airBoneFrequency];
        reBuildSpectrumValues[airBoneDifferenceIndex] = airBoneDifference[airBoneFrequency];
        airBoneDifference = new Spectrum(reBuildSpectrumValues, airBoneDifference.Definition);
      }
      else //If we need to add a frequency we do that
      {
        var frequencies = airBoneDifferenceFrequencies.Union(new[] {closestInputDataFrequency}).OrderBy(x => x).ToList();
        
        var indexOfNewFrequency = frequencies.IndexOf(closestInputDataFrequency);

        var existingValues = airBoneDifference.ValuesList;

        // The gap value is inserted at the sorted position so the values stay aligned with the
        // merged frequency list.
        var newValues = existingValues.Take(indexOfNewFrequency).Concat(new[] { airBoneDifference[airBoneFrequency] }).Concat(existingValues.Skip(indexOfNewFrequency));

        airBoneDifference = new Spectrum(newValues.ToArray(), new SpectrumDefinition(frequencies));
      }
      return airBoneDifference;
    }


    private Dictionary<int, FittingSpectrum> ApplyAirBoneGapToTarget(IReadOnlyDictionary<int, FittingSpectrum> input, Spectrum airBoneSpectrumToApplyToTarget, double airBoneGapMultiplier)
    {
      // Step 4.1:  At intended Frequencies that don't exist in AirBone Spectrum, set airBone to 0
      // Step 4.2:  Get Target, For Each level Set TargetLevel(fi) = TargetLevel(fi) + airBoneSpectrum(fi) * airBoneGapMultiplier;
      var outputTarget = new Dictionary<int, FittingSpectrum>();
      var frequenciesToApplyTo = airBoneSpectrumToApplyToTarget.Definition.Frequencies.ToList();

      foreach (var kvp in input)
      {
        var outputLevelValues = new Dictionary<int, double>();
        var spectrumToApplyTo = kvp.Value;
        var originalOutput = spectrumToApplyTo.GetOutputSpectrum();
        foreach (var intendedFrequency in originalOutput.Definition.Frequencies)
        {
          if (frequenciesToApplyTo.Contains(intendedFrequency))
          {
            // Example: a target of 30 dB, a gap of 20 dB and a percentage of 25 give a multiplier
            // of 0.25, so the result is 30 + 20 × 0.25 = 35 dB.
            outputLevelValues.Add(intendedFrequency, originalOutput[intendedFrequency] + airBoneSpectrumToApplyToTarget[intendedFrequency] * airBoneGapMultiplier);
          }
          else
          {
            outputLevelValues.Add(intendedFrequency, originalOutput[intendedFrequency]);
          }
        }
        var calculated = new Spectrum(outputLevelValues.Values, new SpectrumDefinition(outputLevelValues.Keys.ToList()));
        // Debug logging only. The output spectrum keeps the original frequency order.
        _categorizedLogger.Debug("Air bone gap applied " + kvp.Key, calculated);
        outputTarget.Add(kvp.Key, new FittingSpectrum(spectrumToApplyTo, calculated));
      }
      return outputTarget;
    }

    private static Tuple<int, int> FindRangeOfAirBoneGap(IReadOnlyList<int> airBoneDifferenceFrequencies, IReadOnlyList<double> airBoneDifferenceValues)
    {
      // This holds the last index, not the count.
      var numberOfFrequencies = airBoneDifferenceFrequencies.Count - 1;

      // Scans down from the top for the last frequency with a gap. If there is none, it stops at
      // index 0.
      var lowestFrequencyInGapIndex = numberOfFrequencies;

      //Find highest frequency that has Gap
      while (lowestFrequencyInGapIndex > 0 && airBoneDifferenceValues[lowestFrequencyInGapIndex] < _airBoneGapMinimumIndB)
      {
        lowestFrequencyInGapIndex--;
      }

      var highestFrequencyInGapindex = 0;

      //Find lowest frequency that has Gap
      while (highestFrequencyInGapindex < numberOfFrequencies && airBoneDifferenceValues[highestFrequencyInGapindex] < _airBoneGapMinimumIndB)
      {
        highestFrequencyInGapindex++;
      }

      var lowestFrequency = lowestFrequencyInGapIndex < 0 ? airBoneDifferenceFrequencies.First() : airBoneDifferenceFrequencies[lowestFrequencyInGapIndex];
      var highestFrequency = highestFrequencyInGapindex > airBoneDifferenceFrequencies.Count ? airBoneDifferenceFrequencies.Last() : airBoneDifferenceFrequencies[highestFrequencyInGapindex];
      return new Tuple<int, int>(lowestFrequency, highestFrequency);
    }



    private static Spectrum CreateAirBoneGapSpectrumForDefinition(int lowestFrequency, int highestFrequency, IReadOnlyList<int> definitionFrequencies,Spectrum airBoneDifference)
    {
      //Result should be limited to the given range and definition, containing all required frequencies
      var freq = definitionFrequencies.Where(key => key >= lowestFrequency && key <= highestFrequency).ToList();

      var limitSpectrumOnFreq = new Dictionary<int, double>(freq.Count);
      var airBoneDifferenceKeys = airBoneDifference.Definition.Frequencies.ToList();
      foreach (var  frequency in freq.Where(key => airBoneDifferenceKeys.Contains(key)))
      {
        // Points below 15 dB inside the band are dropped and filled by interpolating between the
        // real gap points.
        if (airBoneDifference[frequency] >= _airBoneGapMinimumIndB)
        {
          limitSpectrumOnFreq.Add(frequency, airBoneDifference[frequency]);
        }
      }

      //If all elements should be removed we don't need to apply anything and can return zero spectrum
      if (!limitSpectrumOnFreq.Any())
      {
        //Extra protection, should only occur if Intended Frequencies are empty
        if (freq.Count <= 0)
        {
          freq = new List<int> { definitionFrequencies.First() };
        }
        // A spectrum built from a definition alone is used as the zero result, so adding it leaves
        // the target unchanged.
        return new Spectrum(new SpectrumDefinition(freq));
      }
      var limitedSpectrum = new Spectrum(limitSpectrumOnFreq.Values, new SpectrumDefinition(limitSpectrumOnFreq.Keys));
      return limitedSpectrum.AdaptWithInterpolation(new SpectrumDefinition(freq));
    }

    //The 250 Hz gap should be at least the 500 Hz gap
    //if there is no 250 Hz, it is added with the value of 500 Hz
    private static Spectrum Gap500HzValueGreaterThan250HzValueRule(Spectrum airBoneDifference, IList<int> airBoneDifferenceFrequencies)
    {
      if (!airBoneDifferenceFrequencies.Contains(500))
      {
        return airBoneDifference;
      }

      if (!airBoneDifferenceFrequencies.Contains(250))
      {
        var value500 = airBoneDifference[500];
        var index500 = airBoneDifferenceFrequencies.IndexOf(500);

        var existingValues = airBoneDifference.Values.ToList();

        var newValues = existingValues.Take(index500).Concat(new[] { value500 }).Concat(existingValues.Skip(index500)).AsReadOnlyList();
        var newDefinition = new SpectrumDefinition(airBoneDifferenceFrequencies.Concat(new[] { 250 }).OrderBy(x => x).AsReadOnlyList());

        return new Spectrum(newValues, newDefinition);
      }

      // Raises 250 Hz up to the 500 Hz gap and never lowers it.
      if (airBoneDifference[500] > airBoneDifference[250])
      {
        var index250 = airBoneDifferenceFrequencies.IndexOf(250);
        var index500 = airBoneDifferenceFrequencies.IndexOf(500);

        var values = airBoneDifference.ValuesList.ToArray();
        values[index250] = values[index500];

        airBoneDifference = new Spectrum(values, airBoneDifference.Definition);
      }
      return airBoneDifference;
    }

    private static bool ValidBoneConductionThresholds(AudiogramSpectrum boneThresholds)
    {
      int[] requiredInputFrequencyRange = { 500, 1000, 2000, 4000 };
      int[] frequencies = boneThresholds.Frequencies.ToArray();
      foreach (var reqFreq in requiredInputFrequencyRange)
      {
        if (!frequencies.Contains(reqFreq))
        {
          return false;
        }
        // A point that exists but is a no-response placeholder or not applicable counts as
        // missing.
        if (boneThresholds[reqFreq].AudiogramPointType == AudiogramPointType.NoResponsePlaceholder ||
            boneThresholds[reqFreq].AudiogramPointType == AudiogramPointType.NotApplicable)
        {
          return false;
        }
      }
      return true;
    }


  }
}
