/*
 * Groups complaints under a name key and keeps the group's Include flag in step with them. The
 * constructor subscribes to each complaint's PropertyChanged. When a complaint changes, the
 * category recomputes its own flag as true if any complaint is included, and raises its own event
 * only on an actual change. The static AddComplaint helper lets category factories pick complaints
 * by factory type.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.ComponentModel;

namespace PRINOZO.App.HearingAid.Services.ExpertAssistant
{
    public class ExpertAssistantCategory : IExpertAssistantCategory, INotifyPropertyChanged
    {
        public ExpertAssistantCategory(string nameStringKey, IReadOnlyList<IExpertAssistantComplaint> complaints)
        {
            this.NameStringKey = nameStringKey;
            this.Complaints = complaints;

            foreach (IExpertAssistantComplaint complaint in complaints)
            {
                complaint.PropertyChanged += OnComplaintChanged;
            }

            this.Include = complaints.Count > 0;
        }

        private void OnComplaintChanged(object sender, PropertyChangedEventArgs e)
        {
            // Any property change on any complaint triggers a full recount, so the result does not
            // depend on which complaint raised the event.
            this.Include = Complaints.Any(f => f.Include);
        }

        public event PropertyChangedEventHandler PropertyChanged;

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
        /// Gets the name string key identifying the Category
        /// </summary>
        public string NameStringKey { get; }

        /// <summary>
        /// Gets the list of complaints in the category
        /// </summary>
        public IReadOnlyList<IExpertAssistantComplaint> Complaints { get; }

        public static void AddComplaint<T>(Dictionary<Type, IExpertAssistantComplaint> complaintDictionary, IList<IExpertAssistantComplaint> list)
            where T : IExpertAssistantComplaintFactory
        {
            if (complaintDictionary.TryGetValue(typeof(T), out IExpertAssistantComplaint complaint))
            {
                // The service stores null for complaints that had no actions, so both checks keep
                // empty complaints out of categories. A missing key, by contrast, throws.
                if (complaint != null && complaint.Actions.Count > 0)
                {
                    list.Add(complaint);
                }
            }
            else
            {
                throw new NotImplementedException($"The factory for {typeof(T).FullName} was not found.");
            }
        }
    }
}
