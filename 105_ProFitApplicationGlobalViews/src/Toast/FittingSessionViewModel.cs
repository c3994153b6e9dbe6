/*
 * Wraps a fitting session for display, exposing its creation time in local time, its product name,
 * the initials from its first item and a selection flag. The journal body is loaded lazily from
 * session-notes journals and kept once it has been read.
 */
using System;
using System.Linq;
using PRINOZO.Common.Extensions.System;
using ProFit.Application.FittingLogicCore.SessionNotes;
using ProFit.OfficeSystem;
using Zenrovio.Shared.Framework.MVVM;

namespace ProFit.Application.GlobalViews.Toast
{
    public class FittingSessionViewModel : PropertyChangedViewModel
    {
        private string _journalBody;
        private bool _isSelected;

        public FittingSessionViewModel(IOfficeSystemFittingSession session)
        {
            Session = session.ThrowIfNull(nameof(session));
        }

        public IOfficeSystemFittingSession Session { get; }

        public DateTime CreateDateLocal => Session.CreateDateUtc.ToLocalTime();
        public string CreateTimeLocal => CreateDateLocal.ToShortTimeString();
        /// <summary>
        /// Null when the session has no items.
        /// </summary>
        public string UserInitials => Session.Items.FirstOrDefault()?.UserInitials;

        public string ProductName => Session.ProductName;

        public bool HasDescription => !string.IsNullOrWhiteSpace(Session.UserDescription);

        /// <summary>
        /// Any journal whose subtype is not None counts here, but only SessionNotes yields a body;
        /// other subtypes make JournalBody return null.
        /// </summary>
        public bool HasJournalBody => Session.Journal is { SubType: not OfficeSystemJournalSubType.None };
        public string JournalBody
        {
            get
            {
                if (!HasJournalBody)
                {
                    return null;
                }

                // A null parse result leaves the cache empty, so the read is tried again on the
                // next get.
                if (_journalBody is null && Session.Journal is { SubType: OfficeSystemJournalSubType.SessionNotes })
                {
                    _journalBody = Session.Journal.GetData<SessionNotesModel>()?.Markdown;
                }
                return _journalBody;
            }
        }

        public bool IsSelected
        {
            get => _isSelected;
            set => SetProperty(ref _isSelected, value);
        }
    }
}
