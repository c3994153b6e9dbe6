/*
 * Builds modeled spectrum sets from a vha: output spectra in dBSPL and gain spectra in dBHL at
 * soft, moderate, loud and maximum-output levels, loudness spectra at 50 and 90, and maps keyed by
 * input level. Each constructor gets IModelingResponseService through the vha component lookup,
 * asks it for the levels it needs and stores the results. A missing service leaves the object in
 * its default state. The Mainstay base holds the shared spectrum properties and a gain acclimation
 * mode check. The output and gain classes use that check to decide whether to make a second
 * request for spectra without the acclimation reduction.
 */
using System.Collections.Generic;
using System.Linq;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Common.EAModel;
using PRINOZO.VirtualFitting.ComponentFramework.Data;
using PRINOZO.VirtualFitting.Features.GainAcclimation;
using PRINOZO.VirtualFitting.HearingAid;
using PRINOZO.VirtualFitting.Services.GainAcclimation;
using PRINOZO.VirtualFitting.Services.RealEarModeling.ModeledOutput;

namespace ProFit.Application.FittingLogicCore
{
	/// <summary>
	/// Every spectrum property starts as its own new Broadband100 spectrum, so readers get an
	/// object even when a constructor returns early or skips the acclimation-free request.
	/// </summary>
	public abstract class MainstayModelSpectrums : IResponseSpectrums
	{
		protected IVirtualHearingAid Vha { get; private set; }

		public Spectrum SoftSpectrum { get; protected set; } = new (SpectrumDefinition.Broadband100);
		public Spectrum MediumSpectrum { get; protected set; } = new (SpectrumDefinition.Broadband100);
		public Spectrum LoudSpectrum { get; protected set; } = new (SpectrumDefinition.Broadband100);
		public Spectrum MaxSpectrum { get; protected set; } = new (SpectrumDefinition.Broadband100);

		public Spectrum SoftSpectrum_IgnoreAutoAccOffsets { get; protected set; } = new (SpectrumDefinition.Broadband100);
		public Spectrum MediumSpectrum_IgnoreAutoAccOffsets { get; protected set; } = new (SpectrumDefinition.Broadband100);
		public Spectrum LoudSpectrum_IgnoreAutoAccOffsets { get; protected set; } = new (SpectrumDefinition.Broadband100);

		public MainstayModelSpectrums(IVirtualHearingAid vha)
		{
			Vha = vha;
		}

		/// <summary>
		/// True only when the vha has a gain acclimation feature and that feature reports automatic
		/// mode; a missing feature counts as false rather than an error.
		/// </summary>
		protected bool NeedsAutoAccSpectrums()
		{
			var gaFeature = Vha.GetComponent<IGainAcclimationFeature>();

			if (gaFeature == null)
			{
				return false;
			}

			return gaFeature.IsInAutomaticMode;
		}
	}

	/// <summary>
	/// Passes dBSPL to the shared detailed constructor; the stimulus and coupler arguments arrive
	/// here in the opposite order from the base constructor's parameter list.
	/// </summary>
	public class ModelOutputDetailedSpectrums : MainstayModelDetailedSpectrums, IModelSpectrums
	{
		public ModelOutputDetailedSpectrums(IVirtualHearingAid vha, MecoModelInputSource modelInputSource, InputStimulusType inputStimulusType, CouplerMode couplerMode
			, int softLevel, int moderateLevel, int loudLevel) : base(vha, modelInputSource, couplerMode, LevelUnit.dBSPL, inputStimulusType, softLevel, moderateLevel, loudLevel)
		{
		}
	}

	/// <summary>
	/// Identical to ModelOutputDetailedSpectrums except that the level unit passed to the base is
	/// dBHL.
	/// </summary>
	public class ModelGainDetailedSpectrums : MainstayModelDetailedSpectrums, IModelSpectrums
	{
		public ModelGainDetailedSpectrums(IVirtualHearingAid vha, MecoModelInputSource modelInputSource, InputStimulusType inputStimulusType, CouplerMode couplerMode
			, int softLevel, int moderateLevel, int loudLevel) : base(vha, modelInputSource, couplerMode, LevelUnit.dBHL, inputStimulusType, softLevel, moderateLevel, loudLevel)
		{
		}
	}

	public class ModelOutputSpectrums : MainstayModelSpectrums, IModelSpectrums
	{
		public ModelOutputSpectrums(IVirtualHearingAid vha, MecoModelInputSource modelInputSource
			, InputStimulusType stimulus, CouplerMode coupler, int softInputLvl, int medInputLvl, int loudInputLvl) : base(vha)
		{
			// The acclimation sub-service is looked up before the null check on the modeling
			// service, but it is read only in the acclimation branch below.
			var modelingResponseService = vha.GetComponent<IModelingResponseService>();

			// Even though we pass soft, mod, loud, MPO as the input levels there is no guarantee the service
			// will return them in the same order.
			var autoAccSubService = vha.GetComponent<IGainAcclimationService>()?.AutomaticGainAcclimation;
			if (modelingResponseService == null)
			{
				return;
			}

			// The fixed 200 fills the MPO slot after the three caller levels.
			var modeledOutputsDictionary = modelingResponseService.GetModeledResponse(modelInputSource
				, new List<int> { softInputLvl, medInputLvl, loudInputLvl, 200 }, coupler, LevelUnit.dBSPL, stimulus);

			// Soft, moderate and loud are found by input-level category because the returned keys
			// are not in request order; First throws InvalidOperationException if a category has
			// no key.
			var soft = modeledOutputsDictionary.First(m => FittingSpectrum.GetInputLevelCategory(m.Key) == InputLevelCategory.SoftInput);
			SoftSpectrum = soft.Value;

			var medium = modeledOutputsDictionary.First(m => FittingSpectrum.GetInputLevelCategory(m.Key) == InputLevelCategory.ModerateInput);
			MediumSpectrum = medium.Value;

			var loud = modeledOutputsDictionary.First(m => FittingSpectrum.GetInputLevelCategory(m.Key) == InputLevelCategory.LoudInput);
			LoudSpectrum = loud.Value;

			// Maximum output is read by exact key rather than by category, so this line relies on
			// the result containing key 200 itself.
			MaxSpectrum = modeledOutputsDictionary[200];

			// All three conditions must hold: automatic acclimation mode, an available automatic
			// sub-service, and a preset-based source, since the second request takes a preset
			// index from ToPresetIndex. Otherwise the _IgnoreAutoAccOffsets properties keep their
			// default spectra.
			if (NeedsAutoAccSpectrums() && autoAccSubService != null && modelInputSource.SourceIsPresetBased())
			{
				// This request leaves out 200, so no acclimation-free maximum spectrum exists. The
				// dictionary variable is reused, and MaxSpectrum was already taken from the first
				// result.
				modeledOutputsDictionary = autoAccSubService.GetModeledResponseWithoutAcclimationReduction(modelInputSource.ToPresetIndex()
					, new List <int> { softInputLvl, medInputLvl, loudInputLvl}, coupler, LevelUnit.dBSPL, stimulus);

				var softIgnoreAutoAcc = modeledOutputsDictionary.First(m => FittingSpectrum.GetInputLevelCategory(m.Key) == InputLevelCategory.SoftInput);
				SoftSpectrum_IgnoreAutoAccOffsets = softIgnoreAutoAcc.Value;

				var mediumIgnoreAutoAcc = modeledOutputsDictionary.First(m => FittingSpectrum.GetInputLevelCategory(m.Key) == InputLevelCategory.ModerateInput);
				MediumSpectrum_IgnoreAutoAccOffsets = mediumIgnoreAutoAcc.Value;

				var loudIgnoreAutoAcc = modeledOutputsDictionary.First(m => FittingSpectrum.GetInputLevelCategory(m.Key) == InputLevelCategory.LoudInput);
				LoudSpectrum_IgnoreAutoAccOffsets = loudIgnoreAutoAcc.Value;
			}
		}
	}

	public class ModelGainSpectrums : MainstayModelSpectrums, IModelGainSpectrums
	{
		/// <summary>
		/// Mirrors ModelOutputSpectrums step for step but requests dBHL in both the main call and
		/// the acclimation-free call.
		/// </summary>
		public ModelGainSpectrums(IVirtualHearingAid vha, MecoModelInputSource modelInputSource
			, InputStimulusType stimulus, CouplerMode coupler, int softInputLvl, int medInputLvl, int loudInputLvl) : base(vha)
		{
			var modelingResponseService = vha.GetComponent<IModelingResponseService>();

			// Even though we pass soft, mod, loud, MPO as the input levels there is no guarantee the service
			// will return them in the same order.
			var autoAccSubService = vha.GetComponent<IGainAcclimationService>()?.AutomaticGainAcclimation;
			if (modelingResponseService == null)
			{
				return;
			}

			var modeledOutputsDictionary = modelingResponseService.GetModeledResponse(modelInputSource
				, new List<int> { softInputLvl, medInputLvl, loudInputLvl, 200 }, coupler, LevelUnit.dBHL, stimulus);

			var soft = modeledOutputsDictionary.First(m => FittingSpectrum.GetInputLevelCategory(m.Key) == InputLevelCategory.SoftInput);
			SoftSpectrum = soft.Value;

			var medium = modeledOutputsDictionary.First(m => FittingSpectrum.GetInputLevelCategory(m.Key) == InputLevelCategory.ModerateInput);
			MediumSpectrum = medium.Value;

			var loud = modeledOutputsDictionary.First(m => FittingSpectrum.GetInputLevelCategory(m.Key) == InputLevelCategory.LoudInput);
			LoudSpectrum = loud.Value;

			MaxSpectrum = modeledOutputsDictionary[200];

			if (NeedsAutoAccSpectrums() && autoAccSubService != null && modelInputSource.SourceIsPresetBased())
			{
				modeledOutputsDictionary = autoAccSubService.GetModeledResponseWithoutAcclimationReduction(modelInputSource.ToPresetIndex()
					, new List<int> { softInputLvl, medInputLvl, loudInputLvl}, coupler, LevelUnit.dBHL, stimulus);

				var softIgnoreAutoAcc = modeledOutputsDictionary.First(m => FittingSpectrum.GetInputLevelCategory(m.Key) == InputLevelCategory.SoftInput);
				SoftSpectrum_IgnoreAutoAccOffsets = softIgnoreAutoAcc.Value;

				var mediumIgnoreAutoAcc = modeledOutputsDictionary.First(m => FittingSpectrum.GetInputLevelCategory(m.Key) == InputLevelCategory.ModerateInput);
				MediumSpectrum_IgnoreAutoAccOffsets = mediumIgnoreAutoAcc.Value;

				var loudIgnoreAutoAcc = modeledOutputsDictionary.First(m => FittingSpectrum.GetInputLevelCategory(m.Key) == InputLevelCategory.LoudInput);
				LoudSpectrum_IgnoreAutoAccOffsets = loudIgnoreAutoAcc.Value;
			}
		}
	}

	/// <summary>
	/// Does not derive from the Mainstay base, so it has no acclimation handling. Its readonly
	/// fields are set only in the constructor and stay at their defaults when the modeling service
	/// is missing.
	/// </summary>
	public class VerifyLoudnessSpectrums : IModelSpectrums
	{
		public readonly Spectrum FiftySpectrum;
		public readonly Spectrum NinetySpectrum;
		public readonly Spectrum MaxSpectrum;

		public VerifyLoudnessSpectrums(IVirtualHearingAid vha, MecoModelInputSource modelInputSource, InputStimulusType stimulus, CouplerMode coupler)
		{
			var modelingResponseService = vha.GetComponent<IModelingResponseService>();
			if (modelingResponseService == null)
			{
				return;
			}

			// Even though we pass 50, 90, MPO as the input levels there is no guarantee the service
			// will return them in the same order.
			var modeledOutputsDictionary = modelingResponseService.GetModeledResponse(modelInputSource
				, new List<int> { 50, 90, 200 }, coupler, LevelUnit.dBSPL, stimulus);

			// The 50 entry is taken as the first key whose category is SoftInput, while 90 and 200
			// are read below by exact key.
			var inputLevel = modeledOutputsDictionary.First(m => FittingSpectrum.GetInputLevelCategory(m.Key) == InputLevelCategory.SoftInput);
			FiftySpectrum = inputLevel.Value;

			NinetySpectrum = modeledOutputsDictionary[90];
			MaxSpectrum = modeledOutputsDictionary[200];
		}
	}

	/// <summary>
	/// The object is itself the map from input level to spectrum, filled once from
	/// GetModeledInputsResponse in dBHL. It stays empty when the service is missing, and
	/// Dictionary.Add throws if a key repeats.
	/// </summary>
	public class InputGainSpectrums : Dictionary<int, Spectrum>, IModelSpectrums
	{
		public InputGainSpectrums(IVirtualHearingAid vha, MecoModelInputSource modelInputSource, CouplerMode coupler
			, InputStimulusType stimulus)
		{
			var modelingResponseService = vha.GetComponent<IModelingResponseService>();
			if(modelingResponseService == null)
			{
				return;
			}

			var result = modelingResponseService.GetModeledInputsResponse(modelInputSource, coupler, LevelUnit.dBHL, stimulus);
			foreach (var pair in result)
			{
				Add(pair.Key, pair.Value);
			}
		}
	}

	/// <summary>
	/// Same as InputGainSpectrums except that the levels are requested in dBSPL.
	/// </summary>
	public class InputOutputSpectrums : Dictionary<int, Spectrum>, IModelSpectrums
	{
		public InputOutputSpectrums(IVirtualHearingAid vha, MecoModelInputSource modelInputSource, CouplerMode coupler
			, InputStimulusType stimulus)
		{
			var modelingResponseService = vha.GetComponent<IModelingResponseService>();
			if (modelingResponseService == null)
			{
				return;
			}

			var result = modelingResponseService.GetModeledInputsResponse(modelInputSource, coupler, LevelUnit.dBSPL, stimulus);
			foreach (var pair in result)
			{
				Add(pair.Key, pair.Value);
			}
		}
	}
}
