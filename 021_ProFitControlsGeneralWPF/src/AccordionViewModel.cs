/*
 * Keeps accordion sections in an observable collection and coordinates their selection. AddItem
 * hands each section a callback into HandleItemSelectionChanged, which calls Deselect on every
 * other section unless AllowMultipleSelections is set. AllowSelectionChange enables or disables
 * only collapsed sections, and Dispose swaps in an empty collection.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;

namespace ProFit.Controls.General.WPF
{
    public class AccordionViewModel : ViewModelBase, IDisposable
    {
        private bool _isInFitting;
        private ObservableCollection<AccordionSectionViewModel> _items;

        public AccordionViewModel() : base(null)
        {
            Items = new ObservableCollection<AccordionSectionViewModel>();
        }

        public bool IsInFitting
        {
            get => _isInFitting;
            set => SetProperty(ref _isInFitting, value, "IsInFitting");
        }

        public bool AllowMultipleSelections { get; set; }

        public ObservableCollection<AccordionSectionViewModel> Items
        {
            get => _items;
            set => SetProperty(ref _items, value, "Items");
        }

        public void AddItem(AccordionSectionViewModel vm)
        {
            // Only sections added here get the callback; sections added straight to Items do not
            // close other sections when selected.
            vm.DeselectOtherSections = new Action<AccordionSectionViewModel>(this.HandleItemSelectionChanged);
            Items.Add(vm);
            OnPropertyChanged("Items");
        }

        protected void ClearItems()
        {
            Items = new ObservableCollection<AccordionSectionViewModel>();
        }

        private void HandleItemSelectionChanged(AccordionSectionViewModel newlySelectedViewModel)
        {
            // if we're not allowing multiple sections at once, we need to 
            // deselect the old section.
            if (!AllowMultipleSelections)
            {
                // The query runs lazily inside the foreach, and every section except the new one
                // is deselected, including ones already closed. With three sections, selecting the
                // second calls Deselect on the first and the third.
                var otherViewModels = from vm in Items where vm != newlySelectedViewModel select vm;

                foreach (var model in otherViewModels)
                {
                    model.Deselect();
                }
            }
        }

        // this is used to enable/disable the section in electronic fitting. 
        public void AllowSelectionChange(bool allowChange)
        {
            // we only want to iterate through the non-selected viewmodels.
            foreach (var sectionViewModel in Items)
            {
                // Expanded sections keep their current IsEnabled, so the open section stays usable
                // while the rest are switched.
                if (sectionViewModel.IsExpanded == false)
                {
                    sectionViewModel.IsEnabled = allowChange;
                }
            }
        }

        public virtual void Dispose()
        {
            this.ClearItems();
        }
    }
}
