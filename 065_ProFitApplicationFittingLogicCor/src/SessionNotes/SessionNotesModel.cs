using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using PRINOZO.Common.Logging;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json.Serialization;
using ProFit.Application.FittingLogicCore.Extensions;
using ProFit.Framework.Components;
using ProFit.Framework.Components.Json;
using ProFit.Framework.Preferences.UserPreferencesLogicCore;
using UserPreferencesLogicCore = ProFit.Framework.Preferences.UserPreferencesLogicCore;
using ProFit.Framework.Utils;
using ProFit.OfficeSystem;
using ProFitStringEnums;

namespace ProFit.Application.FittingLogicCore.SessionNotes {
	/// <summary>
	/// Contains all information to be saved in an Item within the ProFit.OfficeSystem. Messages that will be displayed
	/// in the fitting report should also process contents added to this item.
	/// </summary>
	///
	public class SessionNotesModel : VersionedJsonSerializable<SessionNotesModel> {

		/// <summary>
		/// Schema version of the persisted JSON. Change it whenever the stored shape changes.
		/// </summary>
		public override int Version => 1;

		[JsonIgnore] public DateTime SessionTimestampUtc { get; set; }

		/// <summary>
		/// Where the items from this model should come from OfficeSystem, stopping if data would be changed
		/// </summary>
		[JsonIgnore] public bool IsReadOnly { get; set; }


		/// <summary>
		/// Prior topics count here but not in IsContentEmpty. A model holding only carried-over
		/// topics is content-empty yet not model-empty.
		/// </summary>
		[JsonIgnore]
		public bool IsModelEmpty => !_priorTopics.Any() && IsContentEmpty;

		/// <summary>
		/// Is this model without any user provided content to the fitting report.
		/// If the user has selected to include hearing aid information, then that also counts as content.
		/// </summary>
		[JsonIgnore]
		public bool IsContentEmpty => IsFittingReportContentEmpty
									  && _hiddenUserPrefs?.SessionNotesIncludeHearingAidInformation == false;

		/// <summary>
		/// Only current topics, adjustments and non-blank notes count. Prior topics and hearing-aid
		/// information are ignored.
		/// </summary>
		[JsonIgnore]
		public bool IsFittingReportContentEmpty => !_topics.Any()
												   && !_adjustments.Any()
												   && string.IsNullOrWhiteSpace(Notes);

		/// <summary>
		/// Adjustments alone do not count. Only current topics or non-blank notes make this true.
		/// </summary>
		[JsonIgnore]
		public bool HasUserProvidedContent =>
			_topics.Any()
			|| !string.IsNullOrWhiteSpace(Notes);

		/// <summary>
		/// This model is incomplete if there are topics not marked as 'resolved' or 'revisited'.
		/// </summary>
		[JsonIgnore]
		public bool IsIncomplete =>
			!IsReadOnly
			&& (_priorTopics.Any(t => t.State == SessionTopicState.Unknown) // Any prior topics where the state has not been defined/marked by the user
				|| ( // if there are adjustments saved against CURRENT topics,
					_adjustments.Any()
					&& _topics.Any(t => !_adjustments.Any(a => a.Topics.Contains(t.Id))))); // There are topics which have no associated adjustments.

		public IReadOnlyList<SessionTopicModel> PriorTopics => _priorTopics;

		public IReadOnlyList<SessionTopicModel> Topics => _topics;

		public IReadOnlyList<SessionAdjustmentModel> Adjustments => _adjustments;

		public string Notes {
			get => _notes;
			set {
				// Skipping unchanged values avoids clearing the markdown cache and raising Updated
				// for nothing.
				if (_notes == value) {
					return;
				}

				_notes = value;
				OnUpdated();
			}
		}


		/// <summary>
		/// Markdown form of the model. This will be constructed and cached from the model when this property is first
		/// requested (unless the markdown is pre-set by setter). This property should be updated to null any time
		/// a top-level property of this class is changed (other than the _markdown field, obviously).
		/// </summary>
		public string Markdown {
			get {
				// Built lazily under the lock. Setting null forces a rebuild on the next read, so
				// readers on other threads never see a half-written value.
				lock (_lockMarkdown) {
					return _markdown ?? (_markdown = ToJournalString(asMarkdown: true));
				}
			}
			set {
				lock (_lockMarkdown) {
					_markdown = value;
				}
			}
		}

		private List<SessionTopicModel> _priorTopics = new List<SessionTopicModel>();

		private List<SessionTopicModel> _topics = new List<SessionTopicModel>();

		private List<SessionAdjustmentModel> _adjustments = new List<SessionAdjustmentModel>();

		private string _notes;

		private string _markdown;
		private IReadOnlyPair<IFittingInstrumentDetailsDisplayAdapter> _instrumentDetailsDisplayAdapters;
		/// <summary>
		/// Guards only _markdown. The topic and adjustment lists are not locked.
		/// </summary>
		readonly object _lockMarkdown = new object();
		private UserPreferencesLogicCore.HiddenUserPreferencesFacade _hiddenUserPrefs;

		/// <summary>
		/// Event for whenever the data within the model has changed.
		/// If setting multiple properties on a model at once, the user of that model should unsubscribe from this event
		/// while the properties are being set, and then at the end of the operation, trigger the event once.
		/// </summary>
		public event EventHandler Updated;

		public void Add(SessionTopicModel topic) {
			// Adding the same instance twice does nothing. The subscription keeps topic edits
			// flowing into the cache refresh and Updated.
			if (_topics.Contains(topic)) {
				return;
			}

			_topics.Add(topic);
			topic.PropertyChanged += OnUpdated;
			OnUpdated();
		}

		public void Remove(SessionTopicModel topic) {
			// Removing a topic that is not in the list does nothing and raises no event.
			if (!_topics.Remove(topic)) {
				return;
			}

			topic.PropertyChanged -= OnUpdated;
			OnUpdated();
		}

		/// <summary>
		/// Use to perform the cleanup necessary to ensure that all adjustments constitute a "set".
		/// Try to find equivalent adjustments given what's been saved to session notes and combine into one.
		/// Ensure that adjustments only link to topics, if those topics still exist.
		/// Users are able to modify paired adjustments while they're paired, then un-pair them.
		/// This would eventually lead to odd adjustments that don't have any meaningful
		/// represenation in the instrument on its own.
		/// </summary>
		public void UpdateAdjustments(IReadOnlyList<SessionAdjustmentModel> adjustments) {
			// Each existing adjustment is paired with the first equivalent incoming one. An
			// identical match keeps the old instance. Otherwise the incoming one is kept after
			// taking over the old topic links. Existing adjustments with no match are dropped, and
			// unmatched incoming ones are appended after the kept ones, in input order. Empty
			// input drops everything and counts as a change if anything existed.
			var changes = false;
			var newAdjustments = new List<SessionAdjustmentModel>(adjustments);
			var keptAdjustments = new List<SessionAdjustmentModel>();
			foreach (var adjustment in _adjustments) {
				// All handlers come off first because the list is replaced below. Re-subscribing
				// afterwards leaves each kept adjustment with exactly one handler.
				adjustment.PropertyChanged -= OnUpdated;
				var equivalentAdjustment = newAdjustments.FirstOrDefault(a => a.IsEquivalentTo(adjustment));
				if (equivalentAdjustment != null) {
					if (equivalentAdjustment.IsIdenticalTo(adjustment)) {
						// No change to be made
						keptAdjustments.Add(adjustment);
					}
					else {
						// Update items from current session as necessary
						foreach (var topic in adjustment.Topics) {
							equivalentAdjustment.Associate(topic);
						}

						keptAdjustments.Add(equivalentAdjustment);
						changes = true;
					}

					// Removing the match means each incoming adjustment is paired at most once,
					// and only leftovers count as new.
					newAdjustments.Remove(equivalentAdjustment);
				}
				else {
					// This is an adjustment which has already been saved, but it's no longer associated with the session.
					// i.e. A currently saved adjustment is paired, changed, then unpaired without doing any side pri/ref programming.
					changes = true;
				}
			}

			// We've cleaned up old adjustments. Any adjustments left over are brand new, so add those to the keep list
			// and mark the changes flag to indicate there's a dirty model
			foreach (var newAdjustment in newAdjustments) {
				changes = true;
				keptAdjustments.Add(newAdjustment);
			}

			// Updated fires at most once per call, and only if something changed.
			_adjustments = keptAdjustments;
			foreach (var adjustment in _adjustments) {
				adjustment.PropertyChanged += OnUpdated;
			}

			if (changes) {
				OnUpdated();
			}
		}

		/// <summary>
		/// The cache is cleared even when read-only, so markdown stays current. Only the event is
		/// suppressed.
		/// </summary>
		private void OnUpdated(object sender = null, EventArgs e = null) {
			// Refresh the markdown cache
			Markdown = null;

			if (IsReadOnly) {
				return;
			}

			Updated?.Invoke(this, EventArgs.Empty);
		}

		public void Reset(FittingSessionType fittingSessionType) {
			// Fresh timestamp and cleared state, then prior topics are reloaded. _notes is set
			// directly so the Notes setter does not raise a separate event.
			SessionTimestampUtc = DateTime.UtcNow;
			IsReadOnly = false;
			_priorTopics.Clear();
			_topics.Clear();
			_adjustments.Clear();
			_notes = null;
			Initialize(fittingSessionType);
			OnUpdated();
		}

		public void Initialize(FittingSessionType fittingSessionType, IReadOnlyPair<IFittingInstrumentDetailsDisplayAdapter> instrumentDetailsDisplayAdapters) {
			// Only this overload sets the adapters and preferences that the journal text and
			// hearing-aid section read.
			_instrumentDetailsDisplayAdapters = instrumentDetailsDisplayAdapters;
			foreach (var detailsDisplayAdapter in instrumentDetailsDisplayAdapters) {
				detailsDisplayAdapter.DetailsChanged += OnUpdated;
			}

			_hiddenUserPrefs = new UserPreferencesLogicCore.HiddenUserPreferencesFacade();
			_hiddenUserPrefs.SessionNotesIncludeHearingAidInformationChanged += OnUpdated;
			Initialize(fittingSessionType);
		}

		private void Initialize(FittingSessionType fittingSessionType) {
			Markdown = null;

			// Prior topics are pulled only for sessions that were not retrieved. The first notes
			// session with the same simulation flag is used.
			if (!fittingSessionType.IsRetrieved()) {
				var currentSession = OfficeSystemRoot.Instance.CurrentClient?.FittingSessions.Where(
					s => s.Journal?.SubType == OfficeSystemJournalSubType.FittingSessionNotes
							&& s.IsSimulation == fittingSessionType.IsOrWasSimulation())
					.FirstOrDefault();

				try {
					var lastFittingNotes = currentSession?.Journal.GetData<SessionNotesModel>();
					if (lastFittingNotes != null) {
						// Any topics which are unknown from the last session (should generally be just one, but other scenarios not handled here)
						// Become prior topics in this session
						_priorTopics.AddRange(lastFittingNotes.Topics
							.Where(t => t.State == SessionTopicState.Unknown));
						OnUpdated();
					}
				} catch (Exception e) {
					Logger.Common()?.Warn(nameof(SessionNotesModel), $"Unexpected error deserializing session notes ({currentSession?.CreateDateUtc:O}).", e);
				}
			}

			// Every list is subscribed so edits to any topic or adjustment refresh the cache.
			foreach (var topic in _priorTopics) {
				topic.PropertyChanged += OnUpdated;
			}
			foreach (var topic in _topics) {
				topic.PropertyChanged += OnUpdated;
			}
			foreach (var adjustment in _adjustments) {
				adjustment.PropertyChanged += OnUpdated;
			}
		}

		/// <summary>
		/// Retrieve the topics that don't have a selected state on this instance and determine that state
		/// from the next visit which does have the topic. If none exists, then the topic remains unresolved.
		/// </summary>
		public void FindNextVisitAndUpdateTopics(IOfficeSystemFittingSession thisSession) {
			// A deferred query. It is re-evaluated each time it is enumerated, so it reflects
			// states set inside the loop.
			var unIdentifiedTopics = Topics.Where(topic => topic.State == SessionTopicState.Unknown);

			if (unIdentifiedTopics != null && unIdentifiedTopics.Any()) {
				// The last notes session created after this one, with the same simulation flag, is
				// treated as the next visit.
				var nextSession = OfficeSystemRoot.Instance.CurrentClient?.FittingSessions.Where(
					s => s.Journal?.SubType == OfficeSystemJournalSubType.FittingSessionNotes
							&& s.CreateDateUtc > thisSession.CreateDateUtc
							&& s.IsSimulation == thisSession.IsSimulation)
					.LastOrDefault();

				try {
					var nextSessionNotes = nextSession?.Journal.GetData<SessionNotesModel>();
					if (nextSessionNotes != null) {
						foreach (var topic in unIdentifiedTopics) {
							// Only Resolved is copied back. Any other state in the next visit
							// leaves the topic Unknown.
							if (nextSessionNotes.PriorTopics
								.FirstOrDefault(t => t.Id == topic.Id)?.State == SessionTopicState.Resolved) {
								topic.State = SessionTopicState.Resolved;
							}
						}
					}
				} catch (Exception e) {
					Logger.Common()?.Warn(nameof(SessionNotesModel), $"Unexpected error deserializing session notes ({nextSession?.CreateDateUtc:O}).", e);
				}
			}
		}

		#region Markdown Construction

		private static string ToBodyString(string text, bool asMarkdown, bool isFinalLine = false) {
			if (!asMarkdown) {
				return ToPlainText(text);
			}

			// Two trailing spaces force a markdown line break. The final line omits them so no
			// trailing break is left.
			return isFinalLine ? text.EscapeMarkdown() : $"{text.EscapeMarkdown()}  ";
		}

		/// <summary>
		/// Returns first line for a given feature in an adjustment set.
		/// </summary>
		/// <param name="text"></param>
		/// <param name="asMarkdown"></param>
		/// <returns></returns>
		private static string ToFeatureHeadingString(string text, bool asMarkdown) {
			if (!asMarkdown) {
				return "- " + ToPlainText(text) + ":";
			}

			// Triple underscores render as bold italic in markdown.
			return $"___{text.EscapeMarkdown()}___";
		}

		/// <summary>
		/// Returns the journal entry header for a topic or for the fitting session
		/// </summary>
		/// <remarks>don't need the markdown, but may be useful for info to the FO</remarks>
		/// <param name="headingLevel">Section heading level (e.g. 2 for H2)</param>
		/// <param name="text"></param>
		/// <param name="asMarkdown"></param>
		/// <returns></returns>
		private static string ToHeaderString(int headingLevel, string text, bool asMarkdown) {
			if (!asMarkdown) {
				return ToPlainText(text);
			}

			// Level 2 with text "Notes" gives "## Notes" plus two trailing spaces.
			return $"{new string('#', headingLevel)} {text.EscapeMarkdown()}  ";
		}

		/// <summary>
		/// Markdown uses UTF-8 double-arrow, which is inaccurate for consumers of the plain text
		/// Transform double-arrow back into ASCII equivalent of two consecutive '&gt;'
		/// </summary>
		private static string ToPlainText(string input) {
			if (string.IsNullOrEmpty(input)) {
				return input;
			}

			// Markdown uses UTF-8 double-arrow, which is inaccurate for consumers
			// Transform double-arrow back into ASCII equivalent of two consecutive '>'
			const string regexForDoubleLeftArrow = "»";
			const string stringOfTwoPlainGreaterThanSigns = ">>";
			// Every "»" becomes ">>". The character is not special in a regex, so it matches
			// literally.
			return Regex.Replace(input, regexForDoubleLeftArrow, stringOfTwoPlainGreaterThanSigns);
		}

		/// <summary>
		/// Method to source the content of the journal using current data.
		/// Assumptions about heading level are made in weaving the markdown.
		/// </summary>
		/// <param name="asMarkdown">
		/// Return plain text if markdown is not supported.
		/// Return markdown if true -- scripting requires plain text.
		/// Default true, given all usage currently is through markdown.
		/// </param>
		/// <param name="excludeHearingAidInformation">If true, excludes the hearing aid information from the final output, regardless of the value of <see cref="SessionNotesIncludeHearingAidInformation"/></param>
		/// <returns>The journal entry based on content of the model at this time</returns>
		private string ToJournalString(bool asMarkdown, bool excludeHearingAidInformation = false) {
			// The session header is H2 and the topic and section headers are H3.
			const int sessionHeaderLevel = 2;
			const int topicHeaderLevel = 3;

			// Header
			var sessionTimestamp = this.SessionTimestampUtc.ToLocalTime();
			var stringBuilder = new StringBuilder();
			// The date part is the local day, the abbreviated month and the four-digit year.
			stringBuilder.AppendLine(ToHeaderString(sessionHeaderLevel, $"{UITranslator.GetString(ProFitStringKeys.Label_Fitting_Session_Notes_First_Line)} | {sessionTimestamp:dd MMM yyyy}", asMarkdown));
			stringBuilder.AppendLine();
			// An empty model yields only the header and the no-content line.
			if (IsContentEmpty) {
				stringBuilder.Append(ToBodyString(UITranslator.GetString(ProFitStringKeys.Field_Display_No_Content), asMarkdown, true));
				return stringBuilder.ToString();
			}

			// Topics w/o category
			foreach (var topic in Topics) {
				stringBuilder.AppendLine(ToHeaderString(topicHeaderLevel, topic.Description, asMarkdown));
				// An adjustment linked to several topics is printed under each of them.
				var adjustmentGroups = Adjustments
					.Where(a => a.Topics.Contains(topic.Id))
					.GroupBy(a => a.Feature);

				if (adjustmentGroups.Any()) {
					foreach (var adjustmentGroup in adjustmentGroups) {
						stringBuilder.AppendLine(ToFeatureHeadingString(adjustmentGroup.Key.ToLocalizedString(), asMarkdown));
						foreach (var adjustment in adjustmentGroup) {
							stringBuilder.AppendLine(ToBodyString(adjustment.ToJournalString(), asMarkdown));
						}
					}
				} else {
					stringBuilder.AppendLine(UITranslator.GetString(ProFitStringKeys.SessionNotes_Topics_No_Adjustments));
				}

				stringBuilder.AppendLine();
			}

			// Misc adjustments
			var miscAdjustmentGroups = Adjustments
				.Where(x => x.Topics.Count == 0)
				.GroupBy(a => a.Feature);
			if (miscAdjustmentGroups.Any()) {
				stringBuilder.AppendLine(ToHeaderString(topicHeaderLevel, UITranslator.GetString(Topics.Any() ? ProFitStringKeys.Label_Fitting_Session_Notes_Other_Category : ProFitStringKeys.Header_Session_Notes_Category), asMarkdown));
				foreach (var adjustmentGroup in miscAdjustmentGroups) {
					stringBuilder.AppendLine(ToFeatureHeadingString(adjustmentGroup.Key.ToLocalizedString(), asMarkdown));
					foreach (var adjustment in adjustmentGroup) {
						stringBuilder.AppendLine(ToBodyString(adjustment.ToJournalString(), asMarkdown));
					}
				}

				stringBuilder.AppendLine();
			}

			var includeHearingAidInformation = this._hiddenUserPrefs?.SessionNotesIncludeHearingAidInformation == true && !excludeHearingAidInformation;
			if (!string.IsNullOrWhiteSpace(Notes)) {
				stringBuilder.AppendLine(ToHeaderString(topicHeaderLevel, UITranslator.GetString(ProFitStringKeys.Label_Notes), asMarkdown));
				// Notes end the text unless hearing-aid information follows. In that case a blank
				// line separates them.
				stringBuilder.Append(ToBodyString(Notes, asMarkdown: asMarkdown, isFinalLine: !includeHearingAidInformation));
				if (includeHearingAidInformation) {
					stringBuilder.AppendLine();
					stringBuilder.AppendLine();
				}
			}

			if (includeHearingAidInformation) {
				stringBuilder.Append(GetHearingAidInformation(asMarkdown));
			}

			// Trim removes the blank lines left after the last section.
			return stringBuilder.ToString().Trim();
		}

		public string GetHearingAidInformation(bool asMarkdown) {
			// Blank parts are dropped, so "A", "" and "C" give "A | C".
			string ToMultiComponentString(IEnumerable<string> components) {
				return string.Join(" | ", components.Where(k => !string.IsNullOrWhiteSpace(k)));
			}

			var stringBuilder = new StringBuilder();
			const int topicHeaderLevel = 3;
			stringBuilder.AppendLine(ToHeaderString(topicHeaderLevel, UITranslator.GetString(ProFitStringKeys.Field_Display_Hearing_Aid_Information), asMarkdown));
			var productNames = this._instrumentDetailsDisplayAdapters.GetAbbreviatedMarketedProductNames();
			var serialNumbers = this._instrumentDetailsDisplayAdapters.GetSerialNumbers();
			// One block is written for each supported side.
			foreach (var side in productNames.SupportedSide.GetSingleDormerex2SideIterator()) {
				stringBuilder.AppendLine(ToFeatureHeadingString(EnumToCatStringMapper.GetCommonSideString(side.ToFittingSide(), false, SideStringPluralOption.Binaural), asMarkdown));
				var originalStringComponents = new List<string>
					{
						productNames[side],
						serialNumbers[side],
						_instrumentDetailsDisplayAdapters[side]?.GetFirmwareVersion(simplified: true),
					};
				stringBuilder.AppendLine(ToBodyString(ToMultiComponentString(originalStringComponents), asMarkdown));
				var receiverStringComponents = new List<string>
					{
						_instrumentDetailsDisplayAdapters[side].GetReceiverMatrix(),
						_instrumentDetailsDisplayAdapters[side].GetReceiverCableLength()
					};
				receiverStringComponents.AddRange(_instrumentDetailsDisplayAdapters[side]?.GetEarpieceAcousticOptions(false, true));
				var receiverSettings = ToBodyString(ToMultiComponentString(receiverStringComponents), asMarkdown);
				// The receiver line is left out when all its parts are blank.
				if (!string.IsNullOrWhiteSpace(receiverSettings)) {
					stringBuilder.AppendLine(receiverSettings);
				}
				
				var controlsString = ToMultiComponentString(new List<string>
					{
						_instrumentDetailsDisplayAdapters[side].GetUserControl(),
						_instrumentDetailsDisplayAdapters[side].GetCircuit(),
						_instrumentDetailsDisplayAdapters[side].GetMicrophone()
					});
				var controlsSettings = ToBodyString(controlsString, asMarkdown);
				if (!string.IsNullOrWhiteSpace(controlsSettings)) {
					stringBuilder.AppendLine(controlsSettings);
				}
			}
			
			var accessoriesPaired = this._instrumentDetailsDisplayAdapters.GetCurrentlyPairedAccessories();
			// The accessories heading is written only when at least one accessory is paired.
			if (accessoriesPaired.Any()) {
				stringBuilder.AppendLine(ToFeatureHeadingString(UITranslator.GetString(ProFitStringKeys.Field_Display_Accessories_Paired), asMarkdown));
				stringBuilder.AppendLine(ToBodyString(string.Join(", ", accessoriesPaired), asMarkdown));
			}
			
			return stringBuilder.ToString().Trim();
		}

		public string GetFittingReportMarkdown() {
			return this.ToJournalString(asMarkdown: true, excludeHearingAidInformation: true);
		}

		public string ToPlainText() {
			return ToJournalString(asMarkdown: false);
		}

		/// <summary>
		/// The tracking copy omits Markdown and default values, and each adjustment's Description
		/// and ProgramName. JsonIgnore properties are already excluded.
		/// </summary>
		public string ToDataTrackingJson() {
			JObject jObj = JObject.FromObject(this, new JsonSerializer {
				DefaultValueHandling = DefaultValueHandling.IgnoreAndPopulate,
				ContractResolver = new IgnorePropertiesResolver(nameof(Markdown))
			});
			// The guard skips the pruning when there is no adjustments array.
			if (jObj["Adjustments"] is JArray) {
				foreach (var adjustment in jObj["Adjustments"].OfType<JObject>()) {
					adjustment.Remove("Description");
					adjustment.Remove("ProgramName");
				}
			}

			return jObj.ToString(Formatting.None);
		}

		/// <summary>
		/// Used below to ignore properties that shouldn't be in the serialized json, such as Markdown
		/// </summary>
		private class IgnorePropertiesResolver : DefaultContractResolver {
			private readonly HashSet<string> _propertiesToIgnore;

			public IgnorePropertiesResolver(params string[] propertiesToIgnore) {
				var ignoreProps = new HashSet<string>();
				foreach (var property in propertiesToIgnore) {
					ignoreProps.Add(property);
				}

				this._propertiesToIgnore = ignoreProps;
			}

			protected override JsonProperty CreateProperty(System.Reflection.MemberInfo member, MemberSerialization memberSerialization) {
				JsonProperty property = base.CreateProperty(member, memberSerialization);
				// Matched on the JSON property name, not the member name.
				if (_propertiesToIgnore.Contains(property.PropertyName)) {
					property.ShouldSerialize = _ => false;
				}

				return property;
			}
		}
		#endregion
	}

	public class SessionTopicModel : Zenrovio.Shared.Framework.MVVM.BaseNotifyPropertyChanged {
		/// <summary>
		/// Used only for deserialization. The required Id comes from the JSON.
		/// </summary>
		[JsonConstructor]
		private SessionTopicModel() {
		}

		public SessionTopicModel(string description) {
			// Every new topic gets a fresh Id. Prior-topic matching across visits relies on it.
			Id = Guid.NewGuid();
			Description = description;
		}

		/// <summary>
		/// Copying a topic gives it a new Id and links back through PriorId. It also marks the
		/// original Revisited, which clears it from the Unknown checks.
		/// </summary>
		public SessionTopicModel(SessionTopicModel originalTopic) : this(originalTopic.Description) {
			PriorId = originalTopic.Id;
			originalTopic.State = SessionTopicState.Revisited;
		}

		[JsonRequired]
		public Guid Id { get; private set; }

		[JsonProperty]
		public Guid PriorId { get; set; }

		[JsonConverter(typeof(StringEnumConverter))]
		public SessionTopicState State {
			get => _state;
			set => SetProperty(ref _state, value);
		}

		SessionTopicState _state;

		public string Description {
			get => _description;
			set => SetProperty(ref _description, value);
		}
		string _description;
	}
}
