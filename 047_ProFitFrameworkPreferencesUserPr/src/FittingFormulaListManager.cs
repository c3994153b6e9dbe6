/*
 * Keeps one shared catalogue of fitting formulas, builds from user preferences the lists of
 * formulas offered by default and formulas available at all, and picks a default formula for a
 * patient. The constructor fills the catalogue and builds the two lists from the target-tab option
 * tables. It then subscribes to a preference facade whose change event rebuilds those lists and
 * raises DefaultFittingFormulaListChanged. All three lists order their keys through
 * FittingFormulaComparer. The default-formula methods start from the adult-default preference and
 * adjust it by age group and audiogram validity for the sides last set through
 * SetSidesPresentInFitting.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using PRINOZO.Common.Extensions.System;
using ProFit.Framework.Preferences.UserPreferences;
using ProFit.Framework.Utils;
using ProFit.Framework.Components;
using System.Data;
using PRINOZO.VirtualFitting.ComponentFramework.Data;
using Shared.Framework.Components;
using ProFit.Framework.Configuration;

namespace ProFit.Framework.Preferences.UserPreferencesLogicCore
{
	public class FittingFormulaListManager
	{
		#region Singleton Implementation
		private static FittingFormulaListManager _FittingFormulaListManager;
		/// <summary>
		/// Created on first access through ThreadSafe.LazyInit; the private constructor keeps other
		/// code from building a second manager.
		/// </summary>
		public static FittingFormulaListManager Instance
		{
			get
			{
				return ThreadSafe.LazyInit(ref _FittingFormulaListManager,
				                           delegate
				                           	{
				                           		return new FittingFormulaListManager();
				                           	});
			}
		}
		#endregion Singleton Implementation

		#region Member Data
		/// <summary>
		/// List of all formulas available to use.  Wether it's selected or now.  
		/// Generally used to display state to user.
		/// </summary>
		private SortedList<FittingFormulaName, FittingFormulaItem> _allFittingFormulas =
			new SortedList<FittingFormulaName, FittingFormulaItem>(new FittingFormulaComparer());

		/// <summary>
		/// Formulas from the default options table whose enabling preference is on; every entry
		/// here is also added to the available list.
		/// </summary>
		private SortedList<FittingFormulaName, FittingFormulaItem> _defaultFittingFormulas =
			new SortedList<FittingFormulaName, FittingFormulaItem>(new FittingFormulaComparer());

		/// <summary>
		/// The default formulas plus the enabled non-default options. Both lists are replaced by
		/// new objects on each rebuild, not cleared.
		/// </summary>
		private SortedList<FittingFormulaName, FittingFormulaItem> _availableFittingFormulas =
			new SortedList<FittingFormulaName, FittingFormulaItem>(new FittingFormulaComparer());

		private FittingFormulaUserPreferenceFacade _FittingFormulaFacade;

		/// <summary>
		/// Binaural until SetSidesPresentInFitting is called; it decides which sides' audiograms
		/// are checked for DSL validity.
		/// </summary>
		private FittingSide _sidesPresentInFitting = FittingSide.Binaural;

		#endregion Member Data

		#region Constructor
		private FittingFormulaListManager()
		{
			_allFittingFormulas.Add(FittingFormulaName.Dslio5Rule, new FittingFormulaItem(UserPreference.FittingFormulaDSLIO5, FittingFormulaName.Dslio5Rule, ProFitStringEnums.ProFitStringKeys.Inspire_COM_FittingFormula_Dsl));
			_allFittingFormulas.Add(FittingFormulaName.Genesis, new FittingFormulaItem(UserPreference.FittingFormulaGenesis, FittingFormulaName.Genesis, ProFitStringEnums.ProFitStringKeys.Inspire_COM_FittingFormula_Genesis));
			_allFittingFormulas.Add(FittingFormulaName.Wfa, new FittingFormulaItem(UserPreference.FittingFormulaWFA, FittingFormulaName.Wfa, ProFitStringEnums.ProFitStringKeys.Inspire_COM_FittingFormula_WFA));
			_allFittingFormulas.Add(FittingFormulaName.NalNl2, new FittingFormulaItem(UserPreference.FittingFormulaNALNL2, FittingFormulaName.NalNl2, ProFitStringEnums.ProFitStringKeys.Inspire_COM_FittingFormula_Nalnl));
            // NalNl3 joins the catalogue only when the feature flag is on; a null setting counts
            // as off.
            if (AppConfigSettings.GetAppSettingBool("FeatureFlag_NALNL3").GetValueOrDefault())
            {
                _allFittingFormulas.Add(FittingFormulaName.NalNl3, new FittingFormulaItem(UserPreference.FittingFormulaNALNL3, FittingFormulaName.NalNl3, ProFitStringEnums.ProFitStringKeys.Inspire_COM_FittingFormula_Nalnl3));
            }
			_allFittingFormulas.Add(FittingFormulaName.Nalr, new FittingFormulaItem(UserPreference.FittingFormulaNALR, FittingFormulaName.Nalr, ProFitStringEnums.ProFitStringKeys.Inspire_COM_FittingFormula_Naln));

			// Raised events reach nobody here, since the instance is not yet published to any
			// subscriber.
			CreateDefaultFittingFormulaList();

			_FittingFormulaFacade = new FittingFormulaUserPreferenceFacade();
			// Any change to a monitored formula preference rebuilds the default and available
			// lists.
			_FittingFormulaFacade.FittingFormulaChanged += fittingFormulaFacade_FittingFormulaChanged;
		}
		#endregion Constructor

		#region Public Events
		private WeakMulticastDelegate<EventHandler> _DefaultFittingFormulaListChanged;
		/// <summary>
		/// Fired when the DefaultFittingFormulaList returns a different value
		/// </summary>
		[WeakEvent("_DefaultFittingFormulaListChanged")]
		public event EventHandler DefaultFittingFormulaListChanged
		{
			add { WeakMulticastDelegate<EventHandler>.Add(ref _DefaultFittingFormulaListChanged, value); }
			remove { WeakMulticastDelegate<EventHandler>.Remove(ref _DefaultFittingFormulaListChanged, value); }
		}
		#endregion Public Events

		#region Public Properties
		public SortedList<FittingFormulaName, FittingFormulaItem> AllFittingFormulas
		{
			get
			{
				return _allFittingFormulas;
			}
		}

		/// <summary>
		/// Returns the live list object; after a rebuild this property returns a new list, so
		/// callers should read it again when DefaultFittingFormulaListChanged fires.
		/// </summary>
		public SortedList<FittingFormulaName, FittingFormulaItem> DefaultFittingFormulas
		{
			get
			{
				return _defaultFittingFormulas;
			}
		}

		public SortedList<FittingFormulaName, FittingFormulaItem> AvailableFittingFormulas
		{
			get
			{
				return _availableFittingFormulas;
			}
		}
		#endregion Public Properties

		#region Public Methods
		public FittingFormulaItem GetFittingFormulaItem(UserPreference userPreference)
		{
			// Scans in comparer order and returns the first item bound to the preference, or null
			// if none is.
			foreach (var ffi in from FittingFormulaItem item in AllFittingFormulas.Values 
			                    where item.UserPreference == userPreference 
			                    select item)
			{
				return ffi;
			}
			return null;
		}

		public FittingFormulaItem GetFittingFormulaItem(FittingFormulaName fittingFormula)
		{
			if (fittingFormula == null ||
			    !AllFittingFormulas.ContainsKey(fittingFormula)) return null;
			return AllFittingFormulas[fittingFormula];
		}

		public void SetSidesPresentInFitting(FittingSide sidesInFitting)
		{
			_sidesPresentInFitting = sidesInFitting;
		}

		public FittingFormulaName GetDefaultFittingFormula(PRINOZO.VirtualFitting.Features.PatientInfo.IPatientInformationFeature patientInfoFeature,
																 PRINOZO.VirtualFitting.Features.FittingConfiguration.IFittingConfigurationFeature fittingConfigurationFeature,
			IAudiogram leftAudiogramOverride = null, IAudiogram rightAudiogramOverride = null)
		{
			// This method uses the preference value to determine the default fitting
			// formula option item for fitting.
			var fittingFormulaName = new TargetAccessUserPreferencesFacade().DefaultAdultFittingFormula;
			// Falls back to Genesis when the preferred formula is not in the catalogue or has no
			// position in the fitting configuration; for example, NalNl3 with its feature flag off
			// is not in the catalogue, so Genesis is used.
			fittingFormulaName = 
				GetFittingFormulaItem(fittingFormulaName) == null || 
				!fittingConfigurationFeature.FittingFormula.PositionMap.ContainsPosition(fittingFormulaName) ? 
				FittingFormulaName.Genesis : fittingFormulaName;

			// Each override replaces only its own side; a null override keeps the patient's
			// audiogram for that side.
			var leftAudiogram = leftAudiogramOverride ?? patientInfoFeature.LeftAudiogram;
			var rightAudiogram = rightAudiogramOverride ?? patientInfoFeature.RightAudiogram;

			var audiograms = new Pair<IAudiogram>(leftAudiogram, rightAudiogram);
			return GetDefaultFittingFormulaInternal(audiograms, fittingFormulaName, patientInfoFeature.PatientAgeGroup);
		}

		public FittingFormulaName GetDefaultFittingFormulaOutsideFitting(PatientAgeGroup patientAgeGroup, IAudiogram leftAudiogram, IAudiogram rightAudiogram)
		{
			var fittingFormulaName = new TargetAccessUserPreferencesFacade().DefaultAdultFittingFormula;
			// Same fallback as the in-fitting version, but without the position-map check, since
			// no fitting configuration is involved.
			fittingFormulaName = GetFittingFormulaItem(fittingFormulaName) == null ? FittingFormulaName.Genesis : fittingFormulaName;

			var audiograms = new Pair<IAudiogram>(leftAudiogram, rightAudiogram);
			return GetDefaultFittingFormulaInternal(audiograms, fittingFormulaName, patientAgeGroup);
		}
		#endregion Public Methods

		#region Private Methods
		private void CreateDefaultFittingFormulaList()
		{
			var targetFacade = new TargetTabUserPreferencesFacade();
			var defaultFittingFormulas = targetFacade.DefaultFittingFormulaOptions;
			if (defaultFittingFormulas != null)
			{
				_defaultFittingFormulas = new SortedList<FittingFormulaName, FittingFormulaItem>(defaultFittingFormulas.Rows.Count, new FittingFormulaComparer());
				_availableFittingFormulas = new SortedList<FittingFormulaName, FittingFormulaItem>(defaultFittingFormulas.Rows.Count, new FittingFormulaComparer());

				for (var i = 0; i < defaultFittingFormulas.Rows.Count; i++)
				{
					var row = defaultFittingFormulas.Rows[i];
					// The row's "value" column is parsed with the invariant culture and matched
					// against FittingFormulaName.Id in the catalogue.
					var item = GetFittingFormulaItem(Convert.ToInt32(row["value"], CultureInfo.InvariantCulture));
					// Skips ids not in the catalogue, formulas whose preference is off, and
					// repeats; SortedList.Add throws ArgumentException on an existing key.
					if (item == null || UserPreferencesManagerProxy.Manager.GetBoolPreference(item.UserPreference) == false || _defaultFittingFormulas.ContainsKey(item.FittingFormula)) continue;

					_defaultFittingFormulas.Add(item.FittingFormula, item);
					_availableFittingFormulas.Add(item.FittingFormula, item);
				}
			}
			else
			{
				// Without a default table both lists start empty, but enabled non-default options
				// below can still fill the available list.
				_defaultFittingFormulas = new SortedList<FittingFormulaName, FittingFormulaItem>(new FittingFormulaComparer());
				_availableFittingFormulas = new SortedList<FittingFormulaName, FittingFormulaItem>(new FittingFormulaComparer());
			}

			var nonDefaultFittingFormulas = targetFacade.NonDefaultFittingFormulaOptions;
			if (nonDefaultFittingFormulas != null)
			{
				for (var i = 0; i < nonDefaultFittingFormulas.Rows.Count; i++)
				{
					var row = nonDefaultFittingFormulas.Rows[i];
					var item = GetFittingFormulaItem(Convert.ToInt32(row["value"], CultureInfo.InvariantCulture));

					// A formula listed in both tables is already present from the default pass, so
					// it is skipped here and appears once.
					if (item == null || UserPreferencesManagerProxy.Manager.GetBoolPreference(item.UserPreference) == false || _availableFittingFormulas.ContainsKey(item.FittingFormula)) continue;

					_availableFittingFormulas.Add(item.FittingFormula, item);
				}
			}

			// Raised only after both lists are complete, so handlers see the finished lists.
			_DefaultFittingFormulaListChanged?.Invoke(this, EventArgs.Empty);
		}

		private FittingFormulaItem GetFittingFormulaItem(int fittingFormulaId)
		{
			// Returns the first catalogue item whose formula Id matches, or null.
			return _allFittingFormulas.Values.FirstOrDefault(ffItem => ffItem.FittingFormula.Id == fittingFormulaId);
		}

		private void fittingFormulaFacade_FittingFormulaChanged()
		{
			CreateDefaultFittingFormulaList();
		}

		private FittingFormulaName GetDefaultFittingFormulaInternal(Pair<IAudiogram> audiograms, FittingFormulaName initialDefault, PatientAgeGroup ageGroup)
		{
			// With an unknown age group and a non-DSL default, the preference is returned without
			// checking any audiogram.
			if (ageGroup == PatientAgeGroup.Unknown && initialDefault != FittingFormulaName.Dslio5Rule)
				return initialDefault;

			var validForDsl = true;
			// A binaural fitting checks both sides; if the iterator yields no side, validForDsl
			// stays true.
			var sides = _sidesPresentInFitting.GetSingleSideIterator();
			foreach (var fittingSide in sides)
			{
                // Estimated points are removed so that only the remaining points decide DSL
                // validity; the loop stops at the first invalid side.
                var effectivelyEmptyAudiogram = audiograms[fittingSide].RemoveEstimatedPoints();

                validForDsl = effectivelyEmptyAudiogram.IsValid(FittingFormulaName.Dslio5Rule);

				if (!validForDsl) break;
			}

			// Examples: known age, NalNl2 and valid audiograms give Dslio5Rule; unknown age and
			// DSL stay DSL when valid and become Genesis when invalid; known age, NalNl2 and
			// invalid audiograms keep NalNl2.
			if (validForDsl && ageGroup != PatientAgeGroup.Unknown)
			{
				initialDefault = FittingFormulaName.Dslio5Rule;
			}
			else if (!validForDsl && initialDefault == FittingFormulaName.Dslio5Rule)
			{
				initialDefault = FittingFormulaName.Genesis;
			}
			return initialDefault;
		}

		#endregion Private Methods
	}

	/// <summary>
	/// Binds a formula name to the preference that enables it and to the key of its translatable
	/// display name.
	/// </summary>
	public class FittingFormulaItem
	{
		#region Member Data
		private FittingFormulaName _fittingFormula;
		private UserPreference _userPreference;
		//the InspireStringKey is the key for a string in a reference InspireString that contains a translatable version 
		//of the fitting formula name.
        private ProFitStringEnums.ProFitStringKeys _stringKey;
        private string _displayName;
		#endregion Member Data

		#region Constructor
        public FittingFormulaItem(UserPreference up, FittingFormulaName ff, ProFitStringEnums.ProFitStringKeys inspireStringKey)
		{
			_userPreference = up;
			_fittingFormula = ff;
			_stringKey = inspireStringKey;
		}
		#endregion Constructor

		#region Public Properties
		public FittingFormulaName FittingFormula
		{
			get
			{
				return _fittingFormula;
			}
		}

		public UserPreference UserPreference
		{
			get
			{
				return _userPreference;
			}
		}

		public bool IsFormulaLinear
		{
			get
			{
				return FittingFormula.IsLinearFittingFormula;
			}
		}
		#endregion Public Properties

		#region Public Methods
		public FittingFormulaItem Clone()
		{
			// The cached display name is not copied, so the clone translates again on its first
			// ToString.
			return new FittingFormulaItem(_userPreference, _fittingFormula, _stringKey);
		}

		public override string ToString()
		{
			if (_displayName == null)
			{
				// Translated on the first call only; later calls return the cached string.
				_displayName = UITranslator.GetString(_stringKey);
			}
			return _displayName;
		}
		#endregion Public Methods
	}

	public class FittingFormulaComparer : IComparer<FittingFormulaName>
	{
		/// <summary>
		/// Position in this array sets the key order of every list built with this comparer.
		/// </summary>
		private static readonly FittingFormulaName[] fittingFormulaSortOrder = new[]
		    {
		        FittingFormulaName.Genesis,
		        FittingFormulaName.Estat,
		        FittingFormulaName.NalNl2,
				FittingFormulaName.NalNl3,
		        FittingFormulaName.Dslio5Rule,
		        FittingFormulaName.Nalr,
		        FittingFormulaName.Wfa,
		    };

		public int Compare(FittingFormulaName x, FittingFormulaName y)
		{
			// Null sorts before any formula.
			if (x == null && y == null) return  0;
			if (x == null && y != null) return -1;
			if (x != null && y == null) return  1;

			// A formula missing from the sort table gets index -1, so it sorts first and compares
			// equal to any other missing formula; a SortedList then treats the two as the same
			// key.
			var xIndex = Array.IndexOf(fittingFormulaSortOrder, x);
			var yIndex = Array.IndexOf(fittingFormulaSortOrder, y);

			if (xIndex == yIndex) return  0;
			if (xIndex > yIndex)  return  1;
			if (xIndex < yIndex)  return -1;

			throw new InvalidOperationException("Unknown FittingFormula enumeration.");
		}

	}
	#region user preference facade
	/// <summary>
	/// Turns changes of the formula-enable and default-formula preferences into one argument-less
	/// FittingFormulaChanged event.
	/// </summary>
	public class FittingFormulaUserPreferenceFacade : CommonDelegateUserPreferencesFacade
	{
		#region Member Data
		private WeakMulticastDelegate<FittingFormulaChangedEventHandler> _FittingFormulaChanged;
		#endregion Member Data

		#region Constructor
		public FittingFormulaUserPreferenceFacade()
		{
			// Any of these changes raises the same event, which does not say which preference
			// changed.
			UserPreferencesToMonitor.Add(UserPreference.FittingFormulaWFA);
			UserPreferencesToMonitor.Add(UserPreference.FittingFormulaDSLIO5);
			UserPreferencesToMonitor.Add(UserPreference.FittingFormulaNALNL2);
			UserPreferencesToMonitor.Add(UserPreference.FittingFormulaNALNL3);
			UserPreferencesToMonitor.Add(UserPreference.FittingFormulaNALR);
			UserPreferencesToMonitor.Add(UserPreference.DefaultFittingFormula);
		}
		#endregion Constructor

		#region Public Events
		public delegate void FittingFormulaChangedEventHandler();
		/// <summary>
		/// Fired when one of fitting formula user preferences are changed
		/// </summary>
		[WeakEvent("_FittingFormulaChanged")]
		public event FittingFormulaChangedEventHandler FittingFormulaChanged
		{
			add { WeakMulticastDelegate<FittingFormulaChangedEventHandler>.Add(ref _FittingFormulaChanged, value); }
			remove { WeakMulticastDelegate<FittingFormulaChangedEventHandler>.Remove(ref _FittingFormulaChanged, value); }
		}
		#endregion Public Events

		#region Private Methods
		protected override void OnMonitoredPreferencesChanged()
		{
			// The base handling runs before subscribers are told, so they run after it.
			base.OnMonitoredPreferencesChanged();
			if (_FittingFormulaChanged != null)
				_FittingFormulaChanged.Invoke();
		}
		#endregion Private Methods

		#region Public Properties
		public bool FittingFormulaWFA
		{
			get
			{
				return UserPrefManager.GetBoolPreference(UserPreference.FittingFormulaWFA);
			}
		}

		public bool FittingFormulaDSLIO5
		{
			get
			{
				return UserPrefManager.GetBoolPreference(UserPreference.FittingFormulaDSLIO5);
			}
		}

		public bool FittingFormulaNALR
		{
			get
			{
				return UserPrefManager.GetBoolPreference(UserPreference.FittingFormulaNALR);
			}
		}

		public int DefaultFittingFormula
		{
			get
			{
				// Returns the stored integer value as it is, without mapping it to a formula.
				return UserPrefManager.GetIntPreference(UserPreference.DefaultFittingFormula);
			}
		}

		#endregion
	}
	#endregion
}
