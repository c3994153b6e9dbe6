/*
 * Holds the current left and right audiograms for the office system's current client, or for its
 * clientless provider, and reloads them when the client changes, the clientless audiogram changes
 * or the office-system audiogram changes; after such reloads it raises weak events. Audiograms
 * arrive as XML written by a DataSet with an inline schema. The legacy reader checks a
 * SerializationVersion extended property and the Side, Curve, Key and Value columns, then groups
 * the rows into air, bone and uncomfortable-level spectra for each side. The writer fills an
 * "Audiogram" table the same way. It also turns the threshold and uncomfortable-level curves into
 * spectra for the fitting display. It keeps per-side in-situ flags, which are cleared each time
 * the current pair is replaced.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml;

using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.TeldeLia.Parameters;
using PRINOZO.VirtualFitting.ComponentFramework.Data;
using PRINOZO.VirtualFitting.Services;
using PRINOZO.VirtualFitting.Services.RealEarModeling.AcousticViewConversion;
using PRINOZO.VirtualFitting.Services.TargetGeneration;
using PRINOZO.VirtualFitting.Services.TargetGeneration.Implementation.FittingFormulaComponents;
using ProFit.Framework.Components;
using ProFit.Framework.Utils;
using ProFit.OfficeSystem;

using Shared.Framework.Components;


namespace ProFit.Application.FittingLogicCore
{
	public class AudiogramManager
	{
		/// <summary>
		/// The client this instance subscribed to when it was built. Instance compares it with the
		/// root's current client to decide whether to build a new manager.
		/// </summary>
		private static IOfficeSystemClient _audiogramClient = null;
		private static AudiogramManager _instance = null; 
		
		public static AudiogramManager Instance
		{
			get
			{
				// A new manager is built when none exists, when the root's current client differs
				// from the recorded one, or when there is no root. With no root, every read of
				// Instance builds a fresh manager.
				if ((_instance == null)
				||  (OfficeSystemManager.CurrentRoot == null)
				||  (OfficeSystemManager.CurrentRoot.CurrentClient != _audiogramClient))
				{
					_instance = new AudiogramManager();
				}
				
				return _instance;
			}
		}

		/// <summary>
		/// The office-system audiogram whose AudiogramChangedEvent this manager is subscribed to.
		/// GetAndPopulateAudiogramsFromOfficeSystem swaps it, so only one such subscription is held
		/// at a time.
		/// </summary>
		private IOfficeSystemAudiogram _currentOfficeSystemAudiogram = null;

		/// <summary>
		/// Taken only by InitializeAudiogram. The event handlers and SetCurrentAudiograms do not
		/// take it.
		/// </summary>
		private object obLock = new object();
		public string Notes { get; set; } = String.Empty;
		/// <summary>
		/// The left and right pair the other members read. It can become null through
		/// OnAudiogramRemoved or an office-system load that returns null, which is why readers use
		/// null-conditional access.
		/// </summary>
		private Pair<IAudiogram> _currentAudiograms = new Pair<IAudiogram>(null, null);

		public enum AudiogramCurveType
		{
			Threshold,
			UCL,
			UCLPredicted
		}

		/// <summary>
		/// Maps a FittingSide to a bool in-situ flag. SetCurrentAudiograms empties it, so flags
		/// last only until the next audiogram change.
		/// </summary>
		private Hashtable _inSituMarkers = new Hashtable(2);

		#region Events
		/// <summary>
		/// Adding and removing handlers goes through WeakMulticastDelegate on the backing field
		/// named in the attribute. The other three events follow the same pattern.
		/// </summary>
		[WeakEvent("_AudiogramAdded")]
		public event EventHandler<AudiogramEventArgs> AudiogramAdded
		{
			add { WeakMulticastDelegate<EventHandler<AudiogramEventArgs>>.Add(ref _AudiogramAdded, value); }
			remove { WeakMulticastDelegate<EventHandler<AudiogramEventArgs>>.Remove(ref _AudiogramAdded, value); }
		}
		private WeakMulticastDelegate<EventHandler<AudiogramEventArgs>> _AudiogramAdded = null;
		
		[WeakEvent("_AudiogramRemoved")]
		public event EventHandler<AudiogramEventArgs> AudiogramRemoved
		{
			add { WeakMulticastDelegate<EventHandler<AudiogramEventArgs>>.Add(ref _AudiogramRemoved, value); }
			remove { WeakMulticastDelegate<EventHandler<AudiogramEventArgs>>.Remove(ref _AudiogramRemoved, value); }
		}
		private WeakMulticastDelegate<EventHandler<AudiogramEventArgs>> _AudiogramRemoved = null;
		
		[WeakEvent("_AudiogramUpdated")]
		public event EventHandler<AudiogramEventArgs> AudiogramUpdated
		{
			add { WeakMulticastDelegate<EventHandler<AudiogramEventArgs>>.Add(ref _AudiogramUpdated, value); }
			remove { WeakMulticastDelegate<EventHandler<AudiogramEventArgs>>.Remove(ref _AudiogramUpdated, value); }
		}
		private WeakMulticastDelegate<EventHandler<AudiogramEventArgs>> _AudiogramUpdated = null;

		[WeakEvent("_UseEstimatedData")]
		public event EventHandler<AudiogramEventArgs> UseEstimatedData
		{
			add { WeakMulticastDelegate<EventHandler<AudiogramEventArgs>>.Add(ref _UseEstimatedData, value); }
			remove { WeakMulticastDelegate<EventHandler<AudiogramEventArgs>>.Remove(ref _UseEstimatedData, value); }
		}
		private WeakMulticastDelegate<EventHandler<AudiogramEventArgs>> _UseEstimatedData = null;
		#endregion

		/// <summary>
		/// Loads the audiogram before subscribing to the root. The client is recorded only when one
		/// exists, and that recorded value is what Instance later checks.
		/// </summary>
		private AudiogramManager()
		{
			InitializeAudiogram();
			
			if (OfficeSystemManager.CurrentRoot != null)
			{
				OfficeSystemManager.CurrentRoot.CurrentClientAdded += officeSystemRoot_CurrentClientAdded;
				OfficeSystemManager.CurrentRoot.CurrentClientRemoved += officeSystemRoot_CurrentClientRemoved;

				if (OfficeSystemManager.CurrentRoot.CurrentClient != null)
				{
					OfficeSystemManager.CurrentRoot.CurrentClient.ClientAudiogramChanged += CurrentClient_ClientAudiogramChanged;
					_audiogramClient = OfficeSystemManager.CurrentRoot.CurrentClient;
				}

				if (OfficeSystemManager.CurrentRoot.ClientlessAudiogramProvider != null)
				{
					OfficeSystemManager.CurrentRoot.ClientlessAudiogramProvider.ClientlessAudiogramChanged += clientlessAudiogramProvider_ClientlessAudiogramChanged;
				}
			}
		}

		/// <summary>
		/// Any exception while parsing, including the version and column checks, is replaced by a
		/// pair of new empty Audiogram objects. A null document makes the reader return null, so
		/// the current pair becomes null.
		/// </summary>
		private void SetCurrentAudiogramFromXml(XmlDocument xmlDocument)
		{
			try
			{
				SetCurrentAudiograms(DeserializeLegacyAudiogramFromXmlDocument(xmlDocument));
			}
			catch (Exception)
			{
				SetCurrentAudiograms(new Pair<IAudiogram>(new Audiogram(), new Audiogram()));
			}
		}

		private void clientlessAudiogramProvider_ClientlessAudiogramChanged(object sender, EventArgs e)
		{
			// Reloads from the clientless XML, then raises AudiogramUpdated only for the sides
			// that end up non-null.
			SetCurrentAudiogramFromXml(OfficeSystemManager.CurrentRoot.ClientlessAudiogramProvider.ClientlessAudiogram.Xml);
			FireAudiogramUpdatedEvent(_currentAudiograms.Left, _currentAudiograms.Right);
		}

		/// <summary>
		/// Subscribes to the new client's audiogram changes and clears Notes. It does not reload
		/// the audiogram; that waits for the client's change event or a new instance.
		/// </summary>
		private void officeSystemRoot_CurrentClientAdded(object sender, EventArgs e)
		{
			if (OfficeSystemManager.CurrentRoot?.CurrentClient != null)
			{
				OfficeSystemManager.CurrentRoot.CurrentClient.ClientAudiogramChanged += CurrentClient_ClientAudiogramChanged;
				_audiogramClient = OfficeSystemManager.CurrentRoot.CurrentClient;
				Notes = String.Empty;
			}
		}

		/// <summary>
		/// Unsubscribes from whatever client the root reports when the event fires. If the root has
		/// no current client at that moment, nothing changes and _audiogramClient stays set.
		/// </summary>
		private void officeSystemRoot_CurrentClientRemoved(object sender, EventArgs e)
		{
			if (OfficeSystemManager.CurrentRoot?.CurrentClient != null)
			{
				OfficeSystemManager.CurrentRoot.CurrentClient.ClientAudiogramChanged -= CurrentClient_ClientAudiogramChanged;
				_audiogramClient = null;
				Notes = String.Empty;
			}
		}

		private void CurrentClient_ClientAudiogramChanged(object sender, EventArgs e)
		{
			InitializeAudiogram();
		}


		/// <summary>
		/// With a clientless provider, a Standalone office system still loads from the client's
		/// audiogram, and every other system reads the clientless XML. Without a provider, the
		/// client's audiogram is used. With no root, the current pair is left untouched.
		/// </summary>
		public void InitializeAudiogram()
		{
			lock (obLock)
			{
				if (OfficeSystemManager.CurrentRoot != null)
				{
					if (OfficeSystemManager.CurrentRoot.ClientlessAudiogramProvider != null)
					{
						if (OfficeSystemManager.CurrentRoot.OfficeSystemName == OfficeSystemName.Standalone)
						{
							SetCurrentAudiograms(GetAndPopulateAudiogramsFromOfficeSystem());
						}
						else
						{
							SetCurrentAudiogramFromXml(OfficeSystemManager.CurrentRoot.ClientlessAudiogramProvider.ClientlessAudiogram.Xml);
						}
					}
					else
					{
						SetCurrentAudiograms(GetAndPopulateAudiogramsFromOfficeSystem());
					}
				}
			}
		}

		public IOfficeSystemAudiogram CurrentOfficeSystemAudiogram
		{
			get { return _currentOfficeSystemAudiogram; }
		}

		private Pair<IAudiogram> GetAndPopulateAudiogramsFromOfficeSystem()
		{
			// The two early returns give null, which InitializeAudiogram stores as the current
			// pair. They also skip the subscription swap below.
			if (!(OfficeSystemManager.CurrentRoot?.CanRetrieveAudiogram ?? false))
			{
				return null;
			}

			if (OfficeSystemManager.CurrentRoot?.CurrentClient == null)
			{
				return null;
			}

			var officeSystemAudiogram = OfficeSystemManager.CurrentRoot.CurrentClient.Audiogram;

			// If the client has no audiogram, this pair is returned as constructed, and the
			// reference swap below unsubscribes from the previous audiogram.
			Pair<IAudiogram> audiograms = new Pair<IAudiogram>();

			if (officeSystemAudiogram != null)
			{
				// SetCurrentAudiogramFromXml already catches parse failures. This catch therefore
				// covers failures in Fetch or in reading Xml, and it fills only the local pair
				// with empty audiograms.
				try
				{
					// Fetch the Audiogram if its needs to be fetched
					if (officeSystemAudiogram.NeedsFetch)
					{
						officeSystemAudiogram.Fetch();
					}

					SetCurrentAudiogramFromXml(officeSystemAudiogram.Xml);

					// SetCurrentAudiogramFromXml has already stored the pair. The caller stores
					// the same object again, which clears the in-situ markers a second time.
					audiograms = _currentAudiograms;
				}
				catch (Exception)
				{
					audiograms.SetValues(new Audiogram(), new Audiogram());
				}
			}

			// Handlers are re-attached only when the audiogram object changes. Repeated reloads of
			// the same object therefore do not stack subscriptions.
			if (!object.ReferenceEquals(_currentOfficeSystemAudiogram, officeSystemAudiogram))
			{
				if (_currentOfficeSystemAudiogram != null)
				{
					_currentOfficeSystemAudiogram.AudiogramChangedEvent -= OSAudiogram_AudiogramChangedEvent;
				}

				_currentOfficeSystemAudiogram = officeSystemAudiogram;

				if (_currentOfficeSystemAudiogram != null)
				{
					_currentOfficeSystemAudiogram.AudiogramChangedEvent += OSAudiogram_AudiogramChangedEvent;
				}
			}

			return audiograms;
		}

		#region Deserialization From Office System
		/// <summary>
		/// Reads only the first table of the set and returns the requested side, or null if the
		/// reader returns null.
		/// </summary>
		public static IAudiogram DeserializeLegacyAudiogram(DataSet ds, FittingSide side)
		{
			var audiograms = DeserializeLegacyAudiogramData(ds.Tables[0]);
			return audiograms?.GetValue(side);
		}

		/// <summary>
		/// The document is written as UTF-8 into memory, rewound and read with ReadSchema. The
		/// inline schema therefore sets the column types, and the int and double casts in
		/// CreateAudiogramPoint rely on those types. Without the rewind, ReadXml would start at the
		/// end of the stream.
		/// </summary>
		private static Pair<IAudiogram> DeserializeLegacyAudiogramFromXmlDocument(XmlDocument audiogramDocument)
		{
			if (audiogramDocument != null)
			{
				using (var ds = new DataSet())
				{
					using (var ms = new MemoryStream())
					{
						XmlTextWriter tw = new XmlTextWriter(ms, Encoding.UTF8);
						try
						{
							audiogramDocument.WriteTo(tw);
							tw.Flush();
							ms.Seek(0, SeekOrigin.Begin);
							ds.ReadXml(ms, XmlReadMode.ReadSchema);
							return DeserializeLegacyAudiogramData(ds.Tables[0]);
						}
						finally
						{
							tw.Close();
							ms.Close();
						}
					}
				}
			}
			return null;
		}

		public static Pair<IAudiogram> DeserializeLegacyAudiogramData(DataTable dtAudiogramData)
		{
			// A missing property reads as null, and Convert.ToInt32 turns null into 0. Since 0 is
			// less than 1, the exception is thrown. A stored version of 1 passes.
			if (Convert.ToInt32(dtAudiogramData.ExtendedProperties["SerializationVersion"], CultureInfo.InvariantCulture) < LegacyAudiogramSerializationVersion)
			{
				throw new AudiogramException("This session was saved using a newer version of code than what you have installed.  You must upgrade your software to load this session. " + LegacyAudiogramSerializationVersion, null);
			}

			if (!dtAudiogramData.Columns.Contains("Side") || !dtAudiogramData.Columns.Contains("Curve") || !dtAudiogramData.Columns.Contains("Key") || !dtAudiogramData.Columns.Contains("Value"))
			{
				throw new AudiogramException("Unable to deserialize the provided Audiogram data.  The provided Data Table does not contain the required columns", null);
			}

			// Each side is built by matching the Side column against the literal strings "Left"
			// and "Right".
			return new(DeserializeAudiogramData(dtAudiogramData, "Left"), DeserializeAudiogramData(dtAudiogramData, "Right"));
		}

		private static IAudiogram DeserializeAudiogramData(DataTable dtAudiogramData, string side)
		{
			var ATLPoints = new List<AudiogramPoint>();
			var UCLPoints = new List<AudiogramPoint>();
			var bonePoints = new List<AudiogramPoint>();

			// The side string is placed inside quotes in the filter expression. Rows for other
			// sides are ignored.
			foreach (DataRow dr in dtAudiogramData.Select("Side='" + side + "'"))
			{
				var curveType = (string)dr["Curve"];
				// The point is created before the curve name is checked. Rows with an unrecognised
				// curve are dropped, but their conversion casts still run and can still throw.
				var newPoint = CreateAudiogramPoint(dtAudiogramData, dr, curveType);

				switch (curveType)
				{
					case "ATLCurve":
						ATLPoints.Add(newPoint);
						break;
					case "UCLCurve":
						UCLPoints.Add(newPoint);
						break;
					case "BoneThresholdCurve":
						bonePoints.Add(newPoint);
						break;
				}
			}

			// A curve with no rows becomes null rather than an empty spectrum, through
			// ConvertPointsToSpectrum.
			var audiogram = new Audiogram
			{
				AirConductionThresholds = ConvertPointsToSpectrum(ATLPoints),
				BoneConductionThresholds = ConvertPointsToSpectrum(bonePoints),
				UncomfortableLevel = ConvertPointsToSpectrum(UCLPoints)
			};

			return audiogram;
		}

		private static AudiogramSpectrum ConvertPointsToSpectrum(IReadOnlyList<AudiogramPoint> points)
		{
			// Returning null for an empty list keeps a missing curve as null.
			// SerializeAudiogramCurves then skips it, so it is not written as an empty curve.
			if (points.Count <= 0)
			{
				return null;
			}

			return new(points);
		}

		private static AudiogramPoint CreateAudiogramPoint(DataTable dt, DataRow dr, string curve)
		{
			// Value is stored as a double and truncated toward zero, so 42.7 becomes 42. Key is
			// cast straight to int, which requires an int column.
			var value = (int)(double)dr["Value"];
			var pointType = AudiogramPointType.UserEntered;

			if (dt.Columns.Contains("AudiogramPointType"))
			{
				// When the column exists, its text is parsed as an enum name. An unknown name or
				// an empty cell makes Enum.Parse throw.
				pointType = (AudiogramPointType)Enum.Parse(typeof(AudiogramPointType), dr["AudiogramPointType"].ToString());
			}
			else
			{
				// Only files without the point-type column use this rule. A value of 125 on the
				// ATL or bone curve becomes NoResponse. A UCL point of 125 stays UserEntered.
				if (value == NoResponsePointValue
				&& (curve == "ATLCurve" || curve == "BoneThresholdCurve"))
				{
					pointType = AudiogramPointType.NoResponse;
				}
			}

			return new AudiogramPoint((int)dr["Key"], value, pointType);
		}

		#endregion

		#region Serailization To Office System
		/// <summary>
		/// writeSchema controls whether the inline schema is written. The XML reader in this class
		/// reads with ReadSchema. This entry point always writes estimated points, because it does
		/// not pass serializeEstimatedPoints.
		/// </summary>
		public static void SerializeLegacyAudiogramState(IPair<IAudiogram> audiograms, Stream stream, bool writeSchema)
		{
			using (var serializableData = new DataSet())
			{
				PrepareForSerialization(audiograms, serializableData);
				serializableData.WriteXml(stream, writeSchema ? XmlWriteMode.WriteSchema : XmlWriteMode.IgnoreSchema);
			}
		}

		private static void PrepareForSerialization(IPair<IAudiogram> audiograms, DataSet serializableData, bool serializeEstimatedPoints = true)
		{
			// Create the data table that we will add information to save the Audiogram data
			if (!serializableData.Tables.Contains("Audiogram"))
			{
				var audiogramDataTable = new DataTable("Audiogram");
				audiogramDataTable.Locale = CultureInfo.InvariantCulture;
				audiogramDataTable.Columns.Add("Side", typeof(string));
				audiogramDataTable.Columns.Add("Curve", typeof(string));
				audiogramDataTable.Columns.Add("Key", typeof(int));
				audiogramDataTable.Columns.Add("Value", typeof(double));
				audiogramDataTable.Columns.Add("AudiogramPointType", typeof(string));

				// The version written here equals the minimum the reader accepts, so data saved
				// here passes the version check.
				audiogramDataTable.ExtendedProperties.Add("SerializationVersion", LegacyAudiogramSerializationVersion);
				serializableData.Tables.Add(audiogramDataTable);
			}

			// Both Left and Right must be non-null, because SerializeAudiogramCurves reads their
			// curves without a null check.
			SerializeAudiogramCurves(audiograms.Left, FittingSide.Left, "Audiogram", serializableData, serializeEstimatedPoints);
			SerializeAudiogramCurves(audiograms.Right, FittingSide.Right, "Audiogram", serializableData, serializeEstimatedPoints);
		}

		private static void SerializeAudiogramCurves(IAudiogram audiogram, FittingSide side, string dataTableName, DataSet serializableData, bool serializeEstimatedPoints = true)
		{
			// ATL
			if (audiogram.AirConductionThresholds != null)
			{
				AddCurveToDataTable(side, "ATLCurve", audiogram.AirConductionThresholds, serializableData, dataTableName, serializeEstimatedPoints);
			}

			// UCL
			if (audiogram.UncomfortableLevel != null)
			{
				AddCurveToDataTable(side, "UCLCurve", audiogram.UncomfortableLevel, serializableData, dataTableName, serializeEstimatedPoints);
			}

			// Bone
			if (audiogram.BoneConductionThresholds != null)
			{
				AddCurveToDataTable(side, "BoneThresholdCurve", audiogram.BoneConductionThresholds, serializableData, dataTableName, serializeEstimatedPoints);
			}
		}

		private static void AddCurveToDataTable(FittingSide side, string curveName, AudiogramSpectrum curve, DataSet dataSet, string dataTableName, bool serializeEstimatedPoints)
		{
			// Writes one row for each key and value pair in the spectrum. When
			// serializeEstimatedPoints is false, Estimated points are left out. The point type is
			// stored as its enum name, which the reader parses back.
			foreach (var curvePoint in curve)
			{
				var audiogramPoint = curvePoint.Value;
				if (!serializeEstimatedPoints && audiogramPoint.AudiogramPointType == AudiogramPointType.Estimated)
				{
					continue;
				}

				var newRow = dataSet.Tables[dataTableName].NewRow();
				newRow["Side"] = side;
				newRow["Curve"] = curveName;
				newRow["Key"] = curvePoint.Key;
				newRow["Value"] = audiogramPoint.Value;
				newRow["AudiogramPointType"] = audiogramPoint.AudiogramPointType.ToString();
				dataSet.Tables[dataTableName].Rows.Add(newRow);
			}
		}
		#endregion

		public Spectrum TranslateAudiogramCurveForFittingDisplay(AudiogramCurveType audiogramCurveType, IFittingInstrument fittingInstrument)
		{
			Spectrum displayData = null;

			// Returns null unless the instrument has both an audiogram and a target. The curve
			// type then chooses how the spectrum is derived.
			if (fittingInstrument.Audiogram != null && fittingInstrument.Target != null)
			{
				switch (audiogramCurveType)
				{
					case AudiogramCurveType.Threshold:
						var desiredSpectrumDefinition = new SpectrumDefinition(new[] { 500, 1000, 1500, 2000, 3000, 4000 });
						var virtualHearingAidParameters = fittingInstrument.ModelAndTargetParameters;
						var targetGenerationService = fittingInstrument.VirtualHearingAid.GetComponent<ITargetGenerationService>();
						// Threshold is the target service's SPL thresholds for the coupler,
						// interpolated onto 500, 1000, 1500, 2000, 3000 and 4000. It is null if
						// the service or the thresholds are missing.
						var splOfThreshold = targetGenerationService?.GetSplThresholds(virtualHearingAidParameters.Coupler)?.AdaptWithInterpolation(desiredSpectrumDefinition);
						displayData = splOfThreshold;
						break;
					case AudiogramCurveType.UCL:
						displayData = GetUncomfortableLevelsForFittingDisplay(fittingInstrument);
						break;
					case AudiogramCurveType.UCLPredicted:
						displayData = GetUncomfortableLevelsForFittingDisplay(fittingInstrument, useMaxTarget: true);
						break;
					default:
						break;
				}
			}
			return displayData;
		}
		/// <summary>
		/// Returns the user-entered uncomfortable levels converted through the first target's
		/// coupler mode, or, on the max-target path, the maximum-input target output. Any exception
		/// is logged, swallowed and gives null.
		/// </summary>
		private Spectrum GetUncomfortableLevelsForFittingDisplay(IFittingInstrument fittingInstrument, bool useMaxTarget = false)
		{
			var audiogramUcl = fittingInstrument.Audiogram?.UncomfortableLevel?.ToSpectrum();

			//If a TC 109 DSL Prediction, in which case we don't have an Audiogram.
			useMaxTarget |= fittingInstrument.Target?.FittingFormulaName == FittingFormulaName.Dslio5Rule;
			// With no uncomfortable levels and no max-target path, or with no target at all, there
			// is nothing to derive from.
			if ((audiogramUcl == null && !useMaxTarget) || fittingInstrument.Target == null)
			{
				return null;
			}

			Spectrum result = null;
			try
			{
				if (!useMaxTarget)
				{
					var acousticViewConversionService = fittingInstrument.VirtualHearingAid.GetComponent<IAcousticViewConversionService>();
					var uncomfortableLevel = audiogramUcl;
					// Only the first target entry's coupler mode is used for the conversion.
					var splTarget = fittingInstrument.Target.First();
					result = MaximumTargetHelper.GetUncomfortableThresholdsFromUserEnteredValues(
						uncomfortableThresholds: uncomfortableLevel,
						couplerMode: splTarget.Value.CouplerMode,
						fittingFormulaParameters: fittingInstrument.ModelAndTargetParameters.FittingFormula,
						acousticViewConversionService: acousticViewConversionService,
						desiredUclSpectrumDefinition: uncomfortableLevel.Definition);
				}
				else
				{
					const InputLevelCategory maxInputLevel = InputLevelCategory.Maximum;
					var maxTarget = fittingInstrument.Target[maxInputLevel].GetOutputSpectrum(Bandwidth.FullNarrow);

					// Strip the 125 Hz point and all 6k+ points off, unless the user has entered
					// values for those.
					var unwantedFrequencies = new[] { 125, 6000, 8000 };
					// For example, from Audiogram11's frequencies, 125, 6000 and 8000 are removed
					// unless the audiogram's uncomfortable levels hold a value at that frequency.
					// If a user entered 8000 only, 8000 stays and 125 and 6000 are removed.
					var correctedSpectrumDefinition = SpectrumDefinition.Audiogram11.Frequencies.ToList();
					foreach (var unwantedFreq in unwantedFrequencies)
					{
						double valAtFreq;
						if (audiogramUcl == null 
						|| !audiogramUcl.TryGetValue(unwantedFreq, out valAtFreq))
						{
							// Hack to remove points from the set we interpolate to,
							// thereby excluding them from the Spectrum.
							correctedSpectrumDefinition.Remove(unwantedFreq);
						}
					}
					
					result = maxTarget.AdaptWithInterpolation(new SpectrumDefinition(correctedSpectrumDefinition));
				}
			}
			catch (Exception)
			{
				BasicLogManager.GetLogger(GetType()).SwallowedExceptionDebug(1, string.Empty, null);
			}
			return result;
		}

		#region AudiogramService IPair
		/// <summary>
		/// Returns null when the pair or that side is missing. Otherwise it builds a new Audiogram
		/// from the stored one instead of returning the stored instance.
		/// </summary>
		public IAudiogram CurrentOfficeSystemAudiogramForSide(Side singleSide)
		{
			if (_currentAudiograms?[singleSide] == null)
			{
				return null;
			}

			return new Audiogram(_currentAudiograms[singleSide]);
		}
		#endregion

		public void AddEstimatedAudiogramData(FittingSide side, IAudiogram rightAudiogram, IAudiogram leftAudiogram,
			FittingFormulaName rightFittingFormula, FittingFormulaName leftFittingFormula)
		{
			IAudiogram estimatedRightAudiogram = null;
			IAudiogram estimatedLeftAudiogram = null;

			// Only included sides are estimated. The audiogram for an excluded side is never
			// touched, may be null, and its slot in the event stays null.
			if (side.IsSideIncluded(FittingSide.Right))
			{
				estimatedRightAudiogram = rightAudiogram.AddEstimatedPoints(rightFittingFormula);
			}

			if (side.IsSideIncluded(FittingSide.Left))
			{
				estimatedLeftAudiogram = leftAudiogram.AddEstimatedPoints(leftFittingFormula);
			}

			// Raises UseEstimatedData directly without changing the current pair.
			_UseEstimatedData?.Invoke(this,
				new AudiogramEventArgs(ActionChangedType.Update, estimatedLeftAudiogram, estimatedRightAudiogram, side, false));
		}

		public bool IsShowingAudiogramDialog { get; set; } = false;

		/// <summary>
		/// Every replacement clears the in-situ markers, including a replacement with null.
		/// </summary>
		private void SetCurrentAudiograms(Pair<IAudiogram> newAudiograms)
		{
			_inSituMarkers.Clear();	// clean in-situ markers before each audiogram change.

			_currentAudiograms = newAudiograms;
		}

		/// <summary>
		/// Adds the flag if the side is new, otherwise overwrites it.
		/// </summary>
		public void MarkSideAsInSitu(FittingSide side, bool markAsInSitu)
		{
			if (!_inSituMarkers.Contains(side))
			{
				_inSituMarkers.Add(side, markAsInSitu);
			}
			else
			{
				_inSituMarkers[side] = markAsInSitu;
			}
		}

		public bool SideMarkedAsInSitu(FittingSide side)
		{
			// Only Left and Right are accepted; any other side, including Binaural, throws. A side
			// never marked returns false.
			if (side == FittingSide.Left || side == FittingSide.Right)
			{
				if (_inSituMarkers.Contains(side))
				{
					return (bool)_inSituMarkers[side];
				}
			}
			else
			{
				throw new Exception(string.Format(CultureInfo.InvariantCulture, "SideMarkedAsInSitu doesn't support side {0}", side));
			}

			return false;
		}

		private void OSAudiogram_AudiogramChangedEvent(object sender, AudiogramChangedEventArgs args)
		{
			// The pair is reloaded first so that event handlers see the new audiograms. Change
			// types other than the three listed still reload but raise nothing.
			GetAndPopulateAudiogramsFromOfficeSystem();

			switch (args.Type)
			{
				case ActionChangedType.Add:
					OnAudiogramAdded();
					break;
				case ActionChangedType.Remove:
					OnAudiogramRemoved();
					break;
				case ActionChangedType.Update:
					OnAudiogramUpdated();
					break;
			}

		}

		private void OnAudiogramAdded()
		{
			_AudiogramAdded?.Invoke(this, new AudiogramEventArgs(ActionChangedType.Add, _currentAudiograms?.Left, _currentAudiograms?.Right, FittingSide.Binaural));
		}

		private void OnAudiogramRemoved()
		{
			// Clears the pair and the in-situ markers before raising Removed with null audiograms.
			SetCurrentAudiograms(null);
			_AudiogramRemoved?.Invoke(this, new AudiogramEventArgs(ActionChangedType.Remove, null, null, FittingSide.Binaural));
		}

		private void OnAudiogramUpdated()
		{
			FireAudiogramUpdatedEvent(_currentAudiograms?.Left, _currentAudiograms?.Right);
		}

		private void FireAudiogramUpdatedEvent(IAudiogram leftAudiogram, IAudiogram rightAudiogram)
		{
			// The side set is built from the non-null audiograms. With only a left audiogram it is
			// Left. With neither, no event is raised.
			var whichSides = FittingSide.None;
			if (leftAudiogram != null)
			{
				whichSides = whichSides.AddSide(FittingSide.Left);
			}

			if (rightAudiogram != null)
			{
				whichSides = whichSides.AddSide(FittingSide.Right);
			}

			if (whichSides != FittingSide.None)
			{
				_AudiogramUpdated?.Invoke(this, new AudiogramEventArgs(ActionChangedType.Update, leftAudiogram, rightAudiogram, whichSides));
			}
		}

		/// <summary>
		/// Written with every saved table, and the lowest SerializationVersion the reader accepts.
		/// </summary>
		private const int LegacyAudiogramSerializationVersion = 1;
		/// <summary>
		/// Marks a threshold point as no-response in files that have no point-type column.
		/// </summary>
		private const int NoResponsePointValue = 125;
	}
}
