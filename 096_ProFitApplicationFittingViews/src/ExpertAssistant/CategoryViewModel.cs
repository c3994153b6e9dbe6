/*
 * Builds one category row by merging the left and right categories' complaints into a single list,
 * pairing complaints that share a NameStringKey. The list is sorted by translated text. The list's
 * default collection view is filtered so that only included complaints appear. Change
 * notifications from any complaint refresh that filter and re-raise this row's Include.
 * SelectCommand writes this row into the shared selection object.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows.Data;
using System.Windows.Input;
using PRINOZO.App.HearingAid.Services.ExpertAssistant;
using ProFit.Framework.Utils;
using Zenrovio.Shared.Framework.MVVM;

namespace ProFit.Application.FittingViews.ExpertAssistant {
    public class CategoryViewModel : PropertyChangedViewModel {
        private readonly ExpertAssistantSelection _selection;
        private readonly CollectionView CollectionView;
        private ICommand _selectCommand;

        public CategoryViewModel(ExpertAssistantSelection selection, IExpertAssistantCategory left, IExpertAssistantCategory right, int presetIndex) {
            Left = left;
            Right = right;

            var complaints = new List<ComplaintViewModel>();

            // Keyed by NameStringKey, so Add throws if two left complaints share a key.
            var complaintLookup = new Dictionary<string, IExpertAssistantComplaint> {};
            if(left != null) {
                foreach(var complaint in left.Complaints) {
                    if(complaint is INotifyPropertyChanged cc) {
                        // Every left and right complaint that notifies changes is subscribed, so
                        // the filter is re-evaluated when its state changes.
                        cc.PropertyChanged += OnComplaintPropertyChanged;
                    }
                    complaintLookup.Add(complaint.NameStringKey, complaint);
                }
            }

            if(right != null) {
                foreach(var complaint in right.Complaints) {
                    if(complaint is INotifyPropertyChanged cc) {
                        cc.PropertyChanged += OnComplaintPropertyChanged;
                    }
                    // A match becomes a paired row and is removed from the lookup, so the loop at
                    // the end does not add it again. A later right complaint with the same key
                    // then becomes a right-only row.
                    if(complaintLookup.TryGetValue(complaint.NameStringKey, out var left_complaint)) {
                        complaints.Add(new ComplaintViewModel(left_complaint, complaint, presetIndex));
                        complaintLookup.Remove(left_complaint.NameStringKey);
                    } else {
                        complaints.Add(new ComplaintViewModel(null, complaint, presetIndex));
                    }
                }
            }

            // Entries still in the lookup had no right counterpart, so they become left-only rows.
            foreach(var complaint in complaintLookup.Values) {
                complaints.Add(new ComplaintViewModel(complaint, null, presetIndex));
            }
            // Sorting happens before the view is taken, so the filtered view keeps this order.
            complaints = new List<ComplaintViewModel>(complaints.OrderBy(f => f.Text));

            // The default view is tied to this list instance, which is also exposed as Complaints.
            // A binding to Complaints therefore sees the same filtered view.
            CollectionView = (CollectionView)CollectionViewSource.GetDefaultView(complaints);
            CollectionView.Filter = IncludeComplaint;

            Complaints = complaints;

            _selection = selection;

            // Uses the left category when present, otherwise the right one.
            Text = NGTranslationUtils.GetDormerex2String(Category.NameStringKey) ?? Category.NameStringKey;
        }

        public string Text { get; }

        public bool Include => Left?.Include == true || Right?.Include == true;

        private bool IncludeComplaint(object obj) {
            return obj is ComplaintViewModel complaint && complaint.Include;
        }

        /// <summary>
        /// Any property change refreshes the view, whatever the property name is.
        /// </summary>
        void OnComplaintPropertyChanged(object sender, PropertyChangedEventArgs e) {
            if(sender is IExpertAssistantComplaint complaint) {
                CollectionView.Refresh();
                OnPropertyChanged(nameof(Include));
            }
        }

        public IExpertAssistantCategory Left { get; }
        public IExpertAssistantCategory Right { get; }
        public IExpertAssistantCategory Category => Left ?? Right;
        public List<ComplaintViewModel> Complaints { get; }

        public ICommand SelectCommand {
            get {
                if(_selectCommand == null) {
                    // The command is created on first access and reused. Executing it makes this
                    // row the selection's current category.
                    _selectCommand = new DelegateCommand(f => {
                        _selection.Category = this;
                    });
                }

                return _selectCommand;
            }
        }
    }
}
