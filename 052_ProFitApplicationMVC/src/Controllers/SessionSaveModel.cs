/*
 * Decides whether and how a fitting session is saved. The constructor maps a save reason and the
 * session's state to flags (save required, prompt required, save as new, notes only) and fills in
 * the prompt title, message, buttons and description. Two factory methods build fixed models for
 * snapshot saves that show no prompt. All properties are set at construction, and callers only
 * read them afterwards.
 */
using System;
using System.Globalization;

using PRINOZO.Common.Extensions.System;

using ProFit.Framework.Components;
using ProFit.OfficeSystem;

using Shared.Framework.MVVM;

using ProFitStringEnums;

namespace ProFit.Application.MVC.Controllers
{
    public class SessionSaveModel
    {
        private string _customDescription;

        /// <summary>
        /// The exit context is stored before the session is checked; here it is only read to choose
        /// the buttons for implicit saves.
        /// </summary>
        public SessionSaveModel(SessionSaveReason reason, IOfficeSystemFittingSession session, FittingSessionType activeSessionType, SessionExitContext sessionExitContext = null)
        {
            SessionExitContext = sessionExitContext;
            session.ThrowIfNull(nameof(session));

            // A retrieved session saves only its notes, and such a session is treated as
            // overwritable even if the session itself is not.
            SaveOnlySessionNotes = activeSessionType.IsRetrieved();
            bool sessionCanBeOverwritten = session.IsOverwritable || SaveOnlySessionNotes;

            switch (reason)
            {
                case SessionSaveReason.ExplicitSave:
                    // For a notes-only session, an explicit save is needed only when the journal
                    // is dirty, and a missing journal counts as clean; otherwise an explicit save
                    // is always needed. The early return leaves every other property at its
                    // default (false or null).
                    SaveRequired = SaveOnlySessionNotes ? (session.Journal?.IsDirty ?? false) : true;
                    if (!SaveRequired)
                    {
                        return;
                    }
                    // Overwritable sessions keep their user description and save in place; any
                    // other session prompts with OK and is saved as a new session.
                    if (sessionCanBeOverwritten)
                    {
                        CustomDescription = session.UserDescription;
                    }
                    else
                    {
                        PromptRequired = true;
                        PromptTitle = UITranslator.GetString(ProFitStringKeys.protitle_SaveSessionTitle);
                        PromptButtons = MessageBoxButtons.OK;
                        SaveNew = true;
                    }
                    break;

                // Save As always prompts and always saves a new session, whatever state the
                // session is in.
                case SessionSaveReason.ExplicitSaveAs:
                    SaveRequired = true;
                    PromptRequired = true;
                    PromptTitle = UITranslator.GetString(ProFitStringKeys.protitle_SaveSessionTitle);
                    PromptButtons = MessageBoxButtons.OK;
                    SaveNew = true;
                    break;

                case SessionSaveReason.Implicit:
                    bool isDirty = session.IsDirty;
                    // Example: a session that is not overwritable, clean and new still needs a
                    // save and uses sp_SaveSessionPrompt; one that is dirty but not new uses
                    // sp_SaveSessionAsPrompt.
                    if (!sessionCanBeOverwritten)
                    {
                        SaveRequired = isDirty || session.IsNew;
                        if (!SaveRequired)
                        {
                            return;
                        }

                        PromptTitle = UITranslator.GetString(ProFitStringKeys.protitle_SaveSessionTitle);
                        PromptMessage = UITranslator.GetString(session.IsNew ? ProFitStringKeys.sp_SaveSessionPrompt : ProFitStringKeys.sp_SaveSessionAsPrompt);
                        SaveNew = true;
                    }
                    else
                    {
                        SaveRequired = isDirty;
                        if (!SaveRequired)
                        {
                            return;
                        }
                        PromptTitle = SaveOnlySessionNotes ? UITranslator.GetString(ProFitStringKeys.protitle_SaveSessionNotesTitle) : UITranslator.GetString(ProFitStringKeys.protitle_SaveSessionChangesTitle);
                        PromptMessage = UITranslator.GetString(ProFitStringKeys.sp_SaveSessionPrompt);
                        CustomDescription = session.UserDescription;
                    }

                    PromptRequired = true;
                    // With no exit context, or one that allows cancel, the prompt offers
                    // Yes/No/Cancel; a context with AllowCancel false removes Cancel.
                    PromptButtons = (this.SessionExitContext?.AllowCancel ?? true) ? MessageBoxButtons.YesNoCancel : MessageBoxButtons.YesNo;
                    break;

                default:
                    // Any reason other than the three handled above throws.
                    throw new NotImplementedException();
            }
        }

        /// <summary>
        /// Used only by the factories, which set the private setters through object initializers.
        /// </summary>
        private SessionSaveModel()
        {
        }

        /// <summary>
        /// Saves a new snapshot without prompting. PromptTitle and OK buttons are set even though
        /// PromptRequired is false.
        /// </summary>
        public static SessionSaveModel CreateSaveModelForNewerFittingTime()
        {
            return new SessionSaveModel()
            {
                PromptRequired = false,
                SaveRequired = true,
                SaveNew = true,
                IsSnapshot = true,
                PromptTitle = UITranslator.GetString(ProFitStringKeys.protitle_FittingStartTimeAutoUpdated),
                PromptButtons = MessageBoxButtons.OK
            };
        }

        /// <summary>
        /// The description is formatted from the translated template and the feature name, then cut
        /// to length by the CustomDescription setter.
        /// </summary>
        public static SessionSaveModel CreateSaveModelForAutosave(string autosaveFeatureName)
        {
            return new SessionSaveModel()
            {
                PromptRequired = false,
                SaveRequired = true,
                SaveNew = true,
                IsSnapshot = true,
                CustomDescription = string.Format(CultureInfo.InvariantCulture, UITranslator.GetString(ProFitStringKeys.sp_AutosaveFeatureSessionDescription), autosaveFeatureName)
            };
        }

        public SessionExitContext SessionExitContext { get; }
        public bool SaveRequired { get; private set; }
        public bool PromptRequired { get; private set; }
        public bool SaveNew { get; private set; }
        public bool SaveOnlySessionNotes { get; private set; }
        public bool IsSnapshot { get; private set; }

        public string PromptTitle { get; private set; }
        public string PromptMessage { get; private set; }
        public MessageBoxButtons PromptButtons { get; private set; }
        public string CustomDescription
        {
            get => _customDescription;
            // Example: with a maximum of 50, a 60-character value keeps its first 50 characters;
            // null or shorter values are stored unchanged.
            set => _customDescription = (value?.Length > OfficeSystemLibrary.Instance.MaxItemRecordDescriptionLength ? value.Substring(0, OfficeSystemLibrary.Instance.MaxItemRecordDescriptionLength) : value);
        }
    }
}
