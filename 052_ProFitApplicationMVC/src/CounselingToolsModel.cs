/*
 * Supplies audiogram and phoneme data to the counseling tools. At construction it loads named
 * audiogram presets from a configuration XML file and looks up the session's fitting data manager.
 * The patient audiogram is rebuilt either from the office system's current audiograms or from
 * audiogram-manager event data, and every replacement or point change raises
 * PatientAudiogramChanged. Phoneme lists are read from per-locale XML files and cached by locale.
 * Audiogram-manager subscriptions are re-established through OnViewChanged, each bind and unbind
 * is tallied in a counter, and Dispose detaches them.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml;

using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.VirtualFitting.ComponentFramework.Data;
using ProFit.Application.FittingLogicCore;
using ProFit.Framework.Components;
using ProFit.Framework.Configuration;
using ProFit.Framework.Preferences.UserPreferences;

using Audiogram = PRINOZO.VirtualFitting.ComponentFramework.Data.Audiogram;
using AudiogramPoint = PRINOZO.VirtualFitting.ComponentFramework.Data.AudiogramPoint;
using FittingSide = ProFit.Framework.Components.FittingSide;
using static System.FormattableString;

namespace ProFit.Application.MVC
{
	public class CounselingToolsModel : ICounselingToolsModel, IDisposable
	{
        #region Fields

        /// <summary>
        /// Read once in the constructor from the application's session controller; its
        /// AudiogramChanged event is detached when fitting events are unbound.
        /// </summary>
        private readonly FittingDataManager _currentFittingDataManager;
        /// <summary>
        /// Cleared whenever BindToChangedEvents runs; while true it makes that method detach the
        /// fitting events first.
        /// </summary>
        private bool _boundToFitting;
        private FittingAudiogram _patientAudiogram;
        /// <summary>
        /// Filled by PopulateAudiogramPresets and keyed by the preset type parsed from each Preset
        /// node's Name attribute.
        /// </summary>
        private Dictionary<AudiogramPresetType, AudiogramPreset> _audiogramPresets = new Dictionary<AudiogramPresetType, AudiogramPreset>();
        /// <summary>
        /// Set lazily by DisplayablePhonemes to the current locale's list, or to the English list
        /// if the current locale has no file.
        /// </summary>
        private List<Phoneme> _displayablePhonemes;
        /// <summary>
        /// Cache of parsed phoneme lists keyed by locale string; only locales whose file existed
        /// are stored.
        /// </summary>
        private Dictionary<String, List<Phoneme>> _loadedPhonemeLists = new Dictionary<string, List<Phoneme>>(3);
        /// <summary>
        /// Incremented on each bind and decremented on each unbind of the audiogram-manager or
        /// fitting events, and kept from going below zero.
        /// </summary>
        private Int32 _externalAudiogramDataChangeEventCount;

        #endregion

        #region Properties

        public List<string> PlayingSounds { get; } = new List<string>(2);

        public Pair<string> ArticulationIndexes { get; } = new Pair<string>();

        /// <summary>
        /// Presets are loaded before the fitting data manager lookup, so a missing or malformed
        /// preset file makes construction throw.
        /// </summary>
        public CounselingToolsModel()
        {
            PopulateAudiogramPresets();
            _currentFittingDataManager = AppController.Instance.SessionController.FittingController.Model.FittingDataManager;
        }

        public FittingAudiogram PatientAudiogram
        {
            get
            {
                return _patientAudiogram;
            }
            // The old audiogram's PointChanged handler is detached before the new one is attached,
            // so a replaced audiogram no longer raises notifications here. Assigning null detaches
            // without reattaching but still raises PatientAudiogramChanged.
            private set
            {
                if (_patientAudiogram != null)
                {
                    _patientAudiogram.PointChanged -= _patientAudiogram_PointChanged;
                }

                _patientAudiogram = value;

                if (_patientAudiogram != null)
                {
                    _patientAudiogram.PointChanged += _patientAudiogram_PointChanged;
                }

                OnPatientAudiogramChanged();
            }
        }

        private void _patientAudiogram_PointChanged(object sender, EventArgs e)
        {
            OnPatientAudiogramChanged();
        }

        public event EventHandler PatientAudiogramChanged;

        private void OnPatientAudiogramChanged()
        {
            // The event is raised with a null sender.
            PatientAudiogramChanged?.Invoke(null, EventArgs.Empty);
        }

        /// <summary>
        /// Builds a new instance on every get: an audiogram with 0 dB air-conduction thresholds at
        /// each Audiogram11 frequency, paired with a second audiogram constructed from it.
        /// </summary>
        public FittingAudiogram NormalAudiogram
        {
            get
            {
                var audiogram = new Audiogram();
                audiogram.AirConductionThresholds = CreateNormalAudiogramSpectrum();
                return new FittingAudiogram(audiogram, new Audiogram(audiogram));
            }
        }

        private AudiogramSpectrum CreateNormalAudiogramSpectrum()
        {
            var points = new AudiogramPoint[SpectrumDefinition.Audiogram11.Count];
            for (int i = 0; i < points.Length; i++)
            {
                points[i] = new AudiogramPoint(SpectrumDefinition.Audiogram11[i], 0);
            }

            return new AudiogramSpectrum(points);
        }

        public IReadOnlyDictionary<AudiogramPresetType, AudiogramPreset> AudiogramPresets => _audiogramPresets;

        /// <summary>
        /// This and the following preset lists build a new list on each get from the loaded
        /// presets. The indexer throws KeyNotFoundException if the preset file did not define one
        /// of the listed types.
        /// </summary>
        public List<AudiogramPreset> DefaultAudiogramPresets => new List<AudiogramPreset>(3)
        {
            AudiogramPresets[AudiogramPresetType.GradFlatMild],
            AudiogramPresets[AudiogramPresetType.GradFlatModerate],
            AudiogramPresets[AudiogramPresetType.RisingSevere]
        };

        public List<AudiogramPreset> MildAudiogramPresets => new List<AudiogramPreset>(5)
        {
            AudiogramPresets[AudiogramPresetType.RisingMild],
            AudiogramPresets[AudiogramPresetType.GradFlatMild],
            AudiogramPresets[AudiogramPresetType.SteeplySlopingMild],
            AudiogramPresets[AudiogramPresetType.Precip1500MildMod],
            AudiogramPresets[AudiogramPresetType.Precip2000MildMod]
        };

        public List<AudiogramPreset> ModerateAudiogramPresets => new List<AudiogramPreset>(5)
        {
            AudiogramPresets[AudiogramPresetType.Notched],
			AudiogramPresets[AudiogramPresetType.CookieBite],
            AudiogramPresets[AudiogramPresetType.RisingModerate],
            AudiogramPresets[AudiogramPresetType.GradFlatModerate],
            AudiogramPresets[AudiogramPresetType.SteeplySlopingModerate]
        };

        public List<AudiogramPreset> SevereAudiogramPresets => new List<AudiogramPreset>(5)
        {
            AudiogramPresets[AudiogramPresetType.RisingSevere],
            AudiogramPresets[AudiogramPresetType.GradFlatSevere],
            AudiogramPresets[AudiogramPresetType.SteeplySlopingSevere],
            AudiogramPresets[AudiogramPresetType.Precip1500ModSev],
            AudiogramPresets[AudiogramPresetType.Precip2000Severe]
        };

        /// <summary>
        /// Resolution order is the cached list, then the current locale's file, then the English
        /// file; if none exists an exception is thrown. A null result is not cached, so later gets
        /// try again.
        /// </summary>
        public List<Phoneme> DisplayablePhonemes
        {
            get
            {
                if (_displayablePhonemes == null)
                {
                    _displayablePhonemes = GetDisplayablePhonemesByLocale(TranslationContext.CurrentLocale);

                    if (_displayablePhonemes == null)
                    {
                        _displayablePhonemes = GetDisplayablePhonemesByLocale("en");
                    }
                }

                if (_displayablePhonemes == null)
                {
                    throw new Exception("Displayable Phonemes should never be null... They should default to English.");
                }

                return _displayablePhonemes;
            }
        }

        public List<Phoneme> GetDisplayablePhonemesByLocale(string locale)
        {
            // A cache hit returns the same list instance each time.
            if (!_loadedPhonemeLists.TryGetValue(locale, out var phonemes))
            {
                phonemes = new List<Phoneme>(5);
                XmlDocument xDoc = new XmlDocument();
                String phonemeFilePath = Path.Combine(AppPathManager.ConfigPath, String.Format(CultureInfo.InvariantCulture, "PhonemeData-{0}.xml", locale));

                // Returns null without caching, so the file system is checked again on the next
                // call for this locale.
                if (!File.Exists(phonemeFilePath))
                {
                    return null;
                }

                xDoc.Load(phonemeFilePath);
                // Each Phoneme node needs Text, Frequency and Level child elements whose first
                // child holds the value. Frequency is parsed as an integer and Level as a double,
                // both in XML invariant format.
                foreach (XmlNode node in xDoc.SelectNodes(@"//Phoneme"))
                {
                    String text = node.SelectSingleNode("Text").FirstChild.Value;
                    Int32 freq = XmlConvert.ToInt32(node.SelectSingleNode("Frequency").FirstChild.Value);
                    Double level = XmlConvert.ToDouble(node.SelectSingleNode("Level").FirstChild.Value);
                    phonemes.Add(new Phoneme(text, freq, level));
                }

                _loadedPhonemeLists.Add(locale, phonemes);
            }

            return phonemes;
        }

        public List<String> DisplayablePhonemeLocales
        {
            get
            {
                var locales = new List<String>(2);

                // Takes the part after the first dash or dot separator: PhonemeData-en.xml splits
                // into PhonemeData, en and xml, giving en.
                foreach (String file in Directory.GetFiles(AppPathManager.ConfigPath, "PhonemeData*.xml"))
                {
                    var splitFileName = Path.GetFileName(file).Split('-', '.');
                    locales.Add(splitFileName[1]);
                }

                return locales;
            }
        }

        public string ArticulationIndexText { get; set; }

        #endregion

        /// <summary>
        /// False when there is no patient audiogram or it reports none; otherwise true only if that
        /// side has at least one air-conduction point.
        /// </summary>
        public bool IsPatientAudiogramAvailable(FittingSide side)
        {
            if (PatientAudiogram?.HasAudiogram != true)
            {
                return false;
            }

            return AudiogramContainsPoints(PatientAudiogram.AudiogramForSide(side.ToSide()));
        }
        /// <summary>
        /// Re-registers the event subscriptions each time the view changes.
        /// </summary>
        public void OnViewChanged(object sender, ViewChangedEventArgs e)
        {
            BindToChangedEvents();
        }

	    /// <summary>
	    /// All three spectra hold 0 dB at every Audiogram11 frequency.
	    /// </summary>
	    public static Audiogram CreateDefaultAudiogram()
	    {
	        return new Audiogram
	        {
	            AirConductionThresholds = new AudiogramSpectrum(SpectrumDefinition.Audiogram11.Frequencies.Select(x => new AudiogramPoint(x, 0))),
	            BoneConductionThresholds = new AudiogramSpectrum(SpectrumDefinition.Audiogram11.Frequencies.Select(x => new AudiogramPoint(x, 0))),
	            UncomfortableLevel = new AudiogramSpectrum(SpectrumDefinition.Audiogram11.Frequencies.Select(x => new AudiogramPoint(x, 0)))
	        };
	    }

        private void PopulateAudiogramPresets()
        {
            XmlDocument xDoc = new XmlDocument();
            xDoc.Load(Path.Combine(AppPathManager.ConfigPath, "AudiogramPresetData.xml"));
            // Each Preset node's inner XML carries an inline schema and is read into a fresh
            // DataSet; only its first table is passed to the legacy deserializer.
            foreach (XmlNode node in xDoc.SelectNodes(@"//Preset"))
            {
                using (var dataSet = new DataSet("FittingAudiogram"))
                {
                    using (StringReader stringReader = new StringReader(node.InnerXml))
                    {
                        dataSet.ReadXml(stringReader, XmlReadMode.ReadSchema);
                    }

                    Pair<IAudiogram> audiogram;

                    try
                    {
                        audiogram = AudiogramManager.DeserializeLegacyAudiogramData(dataSet.Tables[0]);
                    }
                    catch (Exception)
                    {
                        // A preset whose data cannot be deserialized still gets an entry, holding
                        // two empty audiograms.
                        audiogram = new Pair<IAudiogram>(new Audiogram(), new Audiogram());
                    }

                    var presetName = node.Attributes.GetNamedItem("Name").Value;
                    
                    // Enum.Parse is case-sensitive here and throws for an unknown name; a repeated
                    // name makes Dictionary.Add throw.
                    var presetType = (AudiogramPresetType)Enum.Parse(typeof(AudiogramPresetType), presetName);

                    _audiogramPresets.Add(presetType, new AudiogramPreset(TranslatePresetAudiogramName(presetType), audiogram, presetType, false));
                }

            }
        }

        private string TranslatePresetAudiogramName(AudiogramPresetType audiogramPresetType)
        {
            // The resource key is the prefix plus the enum member name, for example
            // AudiogramPresetDescription_Notched.
            return UITranslator.GetString(Invariant($"AudiogramPresetDescription_{Enum.GetName(typeof(AudiogramPresetType), audiogramPresetType)}"));
        }

		/// <summary>
		/// Unbinding before binding keeps the audiogram-manager handlers from being attached twice
		/// when the view changes repeatedly. Fitting events are only detached here, and the flag is
		/// cleared afterwards.
		/// </summary>
		private void BindToChangedEvents()
		{
			ManageBindToAudiogramManagerEvents(false);
			
            if (_boundToFitting)
            {
                ManageBindToFittingEvents(false);
            }
			
            _boundToFitting = false;
			ManageBindToAudiogramManagerEvents(true);

		}

		private void ManageBindToAudiogramManagerEvents(bool bind)
		{
			if (!bind)
			{
				AudiogramManager.Instance.AudiogramAdded -= Instance_AudiogramAdded;
				AudiogramManager.Instance.AudiogramRemoved -= Instance_AudiogramRemoved;
				AudiogramManager.Instance.AudiogramUpdated -= Instance_AudiogramUpdated;

				// The counter is floored at zero, so extra unbind calls cannot drive it negative.
				if (_externalAudiogramDataChangeEventCount > 0)
				{
					_externalAudiogramDataChangeEventCount--;
				}
			}
			else
			{
				AudiogramManager.Instance.AudiogramAdded += Instance_AudiogramAdded;
				AudiogramManager.Instance.AudiogramRemoved += Instance_AudiogramRemoved;
				AudiogramManager.Instance.AudiogramUpdated += Instance_AudiogramUpdated;
				_externalAudiogramDataChangeEventCount++;
			}
		}

		private void ManageBindToFittingEvents(bool bind)
		{
			if (!bind)
			{
				// When there is no fitting data manager, unbinding is skipped entirely, including
				// the counter decrement.
				if (_currentFittingDataManager != null)
				{
					_currentFittingDataManager.AudiogramChanged -= CurrentFittingDataManager_AudiogramChanged;
					AppController.Instance.ViewChanged -= AppController_ViewChanged;

					if (_externalAudiogramDataChangeEventCount > 0)
					{
						_externalAudiogramDataChangeEventCount--;
					}
				}
			}
			else
			{
				_currentFittingDataManager.AudiogramChanged += CurrentFittingDataManager_AudiogramChanged;
				AppController.Instance.ViewChanged += AppController_ViewChanged;
				_externalAudiogramDataChangeEventCount++;
			}
		}

		public void UpdatePatientAudiogram()
		{
			UpdatePatientAudiogram(null);
		}

	    private void UpdatePatientAudiogram(Pair<IAudiogram> audiogram)
	    {
	        FittingAudiogram officeAudiogram = null;

	        var instanceAudiogram = new Pair<IAudiogram>(AudiogramManager.Instance.CurrentOfficeSystemAudiogramForSide(Side.Left),
	            AudiogramManager.Instance.CurrentOfficeSystemAudiogramForSide(Side.Right));

	        // The office audiogram is built only if at least one side has a current office system
	        // audiogram.
	        if (instanceAudiogram.Any(x => x != null))
	        {
	            officeAudiogram = new FittingAudiogram(instanceAudiogram.Left, instanceAudiogram.Right);
	        }

	        // With no supplied pair, the office audiogram wins, with all-zero default audiograms
	        // as the fallback. A supplied pair is used as is, even if one side is unset.
	        if (audiogram == null)
	        {
	            if (officeAudiogram != null)
	            {
	                PatientAudiogram = officeAudiogram;
	            }
	            else
	            {
	                PatientAudiogram = new FittingAudiogram(CreateDefaultAudiogram(), CreateDefaultAudiogram());
	            }
	        }
	        else
	        {
	            PatientAudiogram = new FittingAudiogram(audiogram.Left, audiogram.Right);
	        }
        }

	    public bool SuspendEffectUpdate { get; set; }
        /// <summary>
        /// True only when the audiogram exists, has an air-conduction spectrum, and that spectrum
        /// contains at least one point.
        /// </summary>
        private bool AudiogramContainsPoints(IAudiogram audiogram)
        {
            if (audiogram?.AirConductionThresholds?.Any() == true)
            {
                return true;
            }

            return false;
        }

        public bool PatientAudiogramHasAudiogramOnSide(FittingSide side)
        {
            // Only Left or Right are accepted; any other FittingSide value throws.
            if (side != FittingSide.Left && side != FittingSide.Right)
            {
                throw new ArgumentOutOfRangeException(Invariant($"{nameof(side)} must be left or right."));
            }

            bool hasAudiogram = false;

            if (PatientAudiogram.AudiogramForSide(side.ToSide())?.AirConductionThresholds?.Any() == true)
            {
                hasAudiogram = true;
            }

            return hasAudiogram;
        }

        private void Instance_AudiogramUpdated(object sender, AudiogramEventArgs e)
        {
            UpdatePatientAudiogram(CreateAudiogramPair(e));
        }

        private void Instance_AudiogramRemoved(object sender, AudiogramEventArgs e)
        {
            UpdatePatientAudiogram(CreateAudiogramPair(e));
        }

        private void Instance_AudiogramAdded(object sender, AudiogramEventArgs e)
        {
            UpdatePatientAudiogram(CreateAudiogramPair(e));
        }

        /// <summary>
        /// Fills only the sides named in the event, so a left-only event leaves Right unset in the
        /// pair, and the patient audiogram is then built from that partial pair.
        /// </summary>
        private Pair<IAudiogram> CreateAudiogramPair(AudiogramEventArgs e)
        {
            var audiogramPair = new Pair<IAudiogram>();

            if (e.Side.IsSideIncluded(FittingSide.Left))
            {
                audiogramPair.Left = e.NewLeftAudiogram;
            }
            if (e.Side.IsSideIncluded(FittingSide.Right))
            {
                audiogramPair.Right = e.NewRightAudiogram;
            }
            return audiogramPair;
        }

		private void AppController_ViewChanged(object sender, ViewChangedEventArgs e)
		{
			// Only leaving the fitting triggers a refresh, which takes the office-system audiogram
			// path.
			if (e.IsExitingFitting)
			{
				UpdatePatientAudiogram();
			}
		}

		private void CurrentFittingDataManager_AudiogramChanged(object sender, EventArgs e)
		{
			UpdatePatientAudiogram();
		}

		#region IDisposable Members

	    /// <summary>
	    /// Guards Dispose so that repeated calls do nothing.
	    /// </summary>
	    private Boolean _alreadyDisposed;
	    public void Dispose()
	    {
	        // The flag is set and the audiogram-manager handlers are detached.
	        if (!_alreadyDisposed)
	        {
	            _alreadyDisposed = true;
	            ManageBindToAudiogramManagerEvents(false);
	        }
	    }

	    #endregion
	}
}
