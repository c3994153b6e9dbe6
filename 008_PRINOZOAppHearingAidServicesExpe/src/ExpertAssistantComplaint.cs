/*
 * Holds one complaint: its name key, ordered actions and audio file, plus an Include flag driven
 * by a shared ExpertAssistantFilter. The constructor subscribes to the filter, so each change of
 * the filter value recomputes Include. PropertyChanged is raised when Include flips, and
 * ExpertAssistantCategory listens for it. Complaint factories use AddAction to gather actions by
 * type.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.ComponentModel;

namespace PRINOZO.App.HearingAid.Services.ExpertAssistant
{
    public class ExpertAssistantComplaint : IExpertAssistantComplaint, INotifyPropertyChanged
    {
        private readonly ExpertAssistantFilter _filter;
        private readonly ExpertAssistantComplaintFilter[] _complaintFilters;

        public ExpertAssistantComplaint(string nameStringKey, IReadOnlyList<IExpertAssistantAction> actions, ExpertAssistantAudioFile audioFile, ExpertAssistantFilter filter, params ExpertAssistantComplaintFilter[] filters)
        {
            this.NameStringKey = nameStringKey;
            this.Actions = actions;
            this.AudioFile = audioFile;
            _filter = filter;
            // A null params array becomes empty, so Contains below never meets null. With no
            // filters, the complaint matches only while the shared filter has no value.
            _complaintFilters = filters ?? Array.Empty<ExpertAssistantComplaintFilter>();

            _filter.PropertyChanged += OnFilterChanged;

            this.Include = actions.Count > 0;
        }
        public event PropertyChangedEventHandler PropertyChanged;

        private void OnFilterChanged(object sender, PropertyChangedEventArgs e)
        {
            // No filter value includes every complaint. A value includes only complaints whose own
            // filter list contains it, so a complaint built with no filters is excluded by any
            // value.
            this.Include = !_filter.ExpertAssistantComplaintFilter.HasValue || _complaintFilters.Contains(_filter.ExpertAssistantComplaintFilter.Value);
        }

        private bool _include;

        public bool Include
        {
            get => _include;
            set
            {
                if (this._include != value)
                {
                    this._include = value;
                    this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(this.Include)));
                }
            }
        }

        /// <summary>
        /// Gets the name string key identifying the Complaint
        /// </summary>
        public string NameStringKey { get; }

        /// <summary>
        /// Gets the list of actions associated with the complaint
        /// </summary>
        public IReadOnlyList<IExpertAssistantAction> Actions { get; }

        /// <summary>
        /// Gets the <see cref="ExpertAssistantAudioFile"/> associated with the complaint
        /// </summary>
        public ExpertAssistantAudioFile AudioFile { get; }

        public static void AddAction<T>(Dictionary<Type, IExpertAssistantAction> actionDictionary, IList<IExpertAssistantAction> list)
            where T : IExpertAssistantAction
        {
            if (actionDictionary.TryGetValue(typeof(T), out IExpertAssistantAction action))
            {
                // A type registered with a null action is skipped without error, while an
                // unregistered type throws below.
                if (action != null)
                {
                    list.Add(action);
                }
            }
            else
            {
                throw new NotImplementedException($"The factory for {typeof(T).FullName} was not found.");
            }
        }
    }
}
