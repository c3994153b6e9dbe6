/*
 * Defines the details that describe one session-notes adjustment: feature, localized and
 * normalized names, category, reset category, preset index and flags. It also defines variants for
 * up/down deltas, before/after changes, feature resets and preset move or copy. The public
 * constructor translates a string key into both names and hands off to the internal constructor,
 * which stores everything. Subclasses call that internal constructor with names already resolved,
 * or with null names. Clone copies the stored names rather than translating them again.
 */
using System;
using ProFit.Framework.Components;

namespace ProFit.Application.FittingLogicCore.SessionNotes
{
	public class PresetMoveCopySessionNotesAdjustmentDetails : SessionNotesAdjustmentDetails
	{
		/// <summary>
		/// Passing null for the name binds this call to the internal string-based constructor, so
		/// both names stay null and only the category is set. This class has no Clone override, so
		/// a clone comes back as a plain SessionNotesAdjustmentDetails.
		/// </summary>
		public PresetMoveCopySessionNotesAdjustmentDetails(SessionAdjustmentCategory category) : base(SessionNotesFeature.Unknown, null, null, SessionAdjustmentCategory.Undefined, null, category)
		{
		}
	}

	public class SessionNotesAdjustmentDetails : ISessionNotesAdjustmentDetails, ICloneable
	{
		protected SessionAdjustmentCategory _resetByCategory;
		/// <summary>
		/// The delegate is kept beside the fixed category so that ResetByCategory can add a value
		/// computed at read time. Both fields are protected so subclass Clone methods can pass them
		/// on unchanged.
		/// </summary>
		protected Func<SessionAdjustmentCategory> _resetByCategoryFunc;

		public SessionNotesAdjustmentDetails(SessionNotesFeature feature, ProFitStringEnums.ProFitStringKeys adjustmentStringKey, SessionAdjustmentCategory resetByCategory = SessionAdjustmentCategory.Undefined, Func<SessionAdjustmentCategory> resetByCategoryFunc = null, SessionAdjustmentCategory category = SessionAdjustmentCategory.Undefined, int? presetIndex = null, bool alwaysNote = false, bool linkable = true, int? subType = null)
			: this(feature, UITranslator.GetString(adjustmentStringKey), UITranslator.GetNormalizedString(adjustmentStringKey), resetByCategory, resetByCategoryFunc, category, presetIndex, alwaysNote, linkable, subType)
		{
		}

		internal SessionNotesAdjustmentDetails(SessionNotesFeature feature, string localizedAdjustmentName, string normalizedAdjustmentName, SessionAdjustmentCategory resetByCategory = SessionAdjustmentCategory.Undefined, Func<SessionAdjustmentCategory> resetByCategoryFunc = null, SessionAdjustmentCategory category = SessionAdjustmentCategory.Undefined, int? presetIndex = null, bool alwaysNote = false, bool linkable = true, int? subType = null)
		{
			Feature = feature;

			LocalizedAdjustmentName = localizedAdjustmentName;
			NormalizedAdjustmentName = normalizedAdjustmentName;

			_resetByCategory = resetByCategory;
			_resetByCategoryFunc = resetByCategoryFunc;

			Category = category;

			PresetIndex = presetIndex;
			AlwaysNote = alwaysNote;
			Linkable = linkable;
			SubType = subType;
		}

		public SessionNotesFeature Feature { get; }
		public string LocalizedAdjustmentName { get; set; }
		public string NormalizedAdjustmentName { get; set; }

		/// <summary>
		/// The fixed category and the delegate's result are combined with bitwise OR at every read,
		/// so the result can change over time. With no delegate, only the fixed category counts.
		/// </summary>
		public SessionAdjustmentCategory ResetByCategory => _resetByCategory | (_resetByCategoryFunc?.Invoke() ?? SessionAdjustmentCategory.Undefined);

		public SessionAdjustmentCategory Category { get; }
		public int? PresetIndex { get; }
		public bool AlwaysNote { get; }  // Useful for things that are unlinkable but tough to notify via dirty logic like speech redux
		public bool Linkable { get; }
		public int? SubType { get; set; }


		/// <summary>
		/// The delegate is passed by reference, so a clone and its source evaluate the same
		/// function.
		/// </summary>
		public virtual object Clone() => new SessionNotesAdjustmentDetails(Feature, LocalizedAdjustmentName, NormalizedAdjustmentName, _resetByCategory, _resetByCategoryFunc, Category, PresetIndex, AlwaysNote, Linkable, SubType);
	}

	public class UpDownSessionNotesAdjustmentDetails : SessionNotesAdjustmentDetails
	{
		readonly ProFitStringEnums.ProFitStringKeys _deltaLabelStringKey;
		/// <summary>
		/// The enum field alone can't tell a missing key from a key holding the default value, so
		/// this flag records whether a key was given.
		/// </summary>
		readonly bool _hasDeltaLabelStringKey;

		//Keep internal so that SessionNotesFeature dependency does not reach outside SessionNotes namespace
		internal UpDownSessionNotesAdjustmentDetails(SessionNotesFeature feature, string localizedAdjustmentName, string normalizedAdjustmentName, SessionAdjustmentCategory resetByCategory = SessionAdjustmentCategory.Undefined, Func<SessionAdjustmentCategory> resetByCategoryFunc = null, SessionAdjustmentCategory category = SessionAdjustmentCategory.Undefined, int? presetIndex = null, bool alwaysNote = false, bool linkable = true, int? subType = null, ProFitStringEnums.ProFitStringKeys? deltaLabelStringKey = null, int? deltaMultiplier = null)
			: base(feature, localizedAdjustmentName, normalizedAdjustmentName, resetByCategory, resetByCategoryFunc, category, presetIndex, alwaysNote, linkable, subType)
		{
			// Both labels are translated once here; when no key is given they stay null.
			if (deltaLabelStringKey != null)
			{
				_deltaLabelStringKey = deltaLabelStringKey.Value;
				_hasDeltaLabelStringKey = true;
				LocalizedDeltaLabel = UITranslator.GetString(_deltaLabelStringKey);
				NormalizedDeltaLabel = UITranslator.GetNormalizedString(_deltaLabelStringKey);
			}

			DeltaMultiplier = deltaMultiplier;
		}


		public string LocalizedDeltaLabel { get; }
		public string NormalizedDeltaLabel { get; }
		public int? DeltaMultiplier { get; }

		/// <summary>
		/// When no key was given, no key is passed on, so a clone keeps null labels like the
		/// original.
		/// </summary>
		public override object Clone() => new UpDownSessionNotesAdjustmentDetails(Feature, LocalizedAdjustmentName, NormalizedAdjustmentName, _resetByCategory, _resetByCategoryFunc, Category, PresetIndex, AlwaysNote, Linkable, SubType, _hasDeltaLabelStringKey ? _deltaLabelStringKey : (ProFitStringEnums.ProFitStringKeys?)null, DeltaMultiplier);
	}

	//Note: This was at times being set to "True" on subsequent SessionNotesManager.Append() call AFTER the desired adjustmentContext.Details were provided.
	// This means genuine adjustments appended after a global reset will have a ResetAll details object appended if not handled delicately. Therefore, this class is NOT exposed to SessionNotesFeature clients for use.
	public class BeforeAfterSessionNotesAdjustmentDetails : SessionNotesAdjustmentDetails
	{
		//Keep internal so that SessionNotesFeature dependency does not reach outside SessionNotes namespace
		internal BeforeAfterSessionNotesAdjustmentDetails(SessionNotesFeature feature, string localizedAdjustmentName, string normalizedAdjustmentName, SessionAdjustmentCategory resetByCategory = SessionAdjustmentCategory.Undefined, Func<SessionAdjustmentCategory> resetByCategoryFunc = null,
		                                                  SessionAdjustmentCategory category = SessionAdjustmentCategory.Undefined, int? presetIndex = null, bool alwaysNote = false, bool linkable = true, int? subType = null)
			: base(feature, localizedAdjustmentName, normalizedAdjustmentName, resetByCategory, resetByCategoryFunc, category, presetIndex, alwaysNote, linkable, subType)
		{
		}

		/// <summary>
		/// Overridden so that a clone stays a BeforeAfterSessionNotesAdjustmentDetails and is not
		/// reduced to the base type.
		/// </summary>
		public override object Clone() => new BeforeAfterSessionNotesAdjustmentDetails(Feature, LocalizedAdjustmentName, NormalizedAdjustmentName, _resetByCategory, _resetByCategoryFunc, Category, PresetIndex, AlwaysNote, Linkable, SubType);
	}
	
	public class FeatureResetSessionNotesAdjustmentDetails : SessionNotesAdjustmentDetails
	{
		/// <summary>
		/// Names are null and the category is Undefined, so only the feature and the preset index
		/// carry information. As with the preset move/copy variant, Clone returns the base type.
		/// </summary>
		public FeatureResetSessionNotesAdjustmentDetails(SessionNotesFeature feature, int? presetIndex = null) : base(feature, null, null, SessionAdjustmentCategory.Undefined, null, SessionAdjustmentCategory.Undefined, presetIndex)
		{
		}
	}
}
