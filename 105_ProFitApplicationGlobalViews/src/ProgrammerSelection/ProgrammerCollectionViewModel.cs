/*
 * Holds the observable list of detected programmer view models that the panels bind to, plus flags
 * for whether a selection exists and whether a search is running. Callers fill it through Clear
 * and Add, then may call SelectProgrammerIfOnlyOneExists to pick a lone usable programmer
 * automatically. HasSelected is only ever set from outside; nothing here updates it when an item's
 * IsSelected changes.
 */
using System.Collections.ObjectModel;
using Zenrovio.Shared.Framework.MVVM;

namespace ProFit.Application.GlobalViews.ProgrammerSelection
{
    public class ProgrammerCollectionViewModel : PropertyChangedViewModel
    {
        #region Private Fields

        private bool _hasSelected;
        private bool _isSearchingProgrammers;
        /// <summary>
        /// Readonly, so bindings keep the same collection instance for the life of the view model;
        /// Clear empties it in place rather than replacing it.
        /// </summary>
        private readonly ObservableCollection<DetectedProgrammerViewModel> _programmers;
        #endregion Private Fields

        #region Constructors

        public ProgrammerCollectionViewModel()
        {
            _programmers = new ObservableCollection<DetectedProgrammerViewModel>();
        }

        #endregion Constructors


        #region Public Properties

        /// <summary>
        ///  is there a selected programmer
        /// </summary>
        public bool HasSelected
        {
            get { return _hasSelected; }
            set { SetProperty(ref _hasSelected, value); }
        }

        public bool IsSearchingProgrammers
        {
            get { return _isSearchingProgrammers; }
            set { SetProperty(ref _isSearchingProgrammers, value); }
        }

        public ObservableCollection<DetectedProgrammerViewModel> Programmers { get { return _programmers; } }

        #endregion Public Properties

        public void Clear()
        {
            _programmers.Clear();
        }

        public void Add(DetectedProgrammerViewModel vm)
        {
            _programmers.Add(vm);
        }

        /// <summary>
        /// Indexes directly, so an index outside 0 to Count-1 throws ArgumentOutOfRangeException.
        /// </summary>
        public DetectedProgrammerViewModel ElementAt(int index)
        {
            return _programmers[index];
        }

        public void UnselectAll()
        {
            foreach (DetectedProgrammerViewModel programmer in _programmers)
            {
                programmer.IsSelected = false;
            }
        }

        /// <summary>
        /// Depends on the caller having set HasSelected first. With exactly one item and
        /// HasSelected false, that item is selected only if it is available for use; with zero
        /// items, or two or more, nothing changes.
        /// </summary>
        public void SelectProgrammerIfOnlyOneExists()
        {
            if (!HasSelected && _programmers.Count == 1)
            {
                var detectedProgrammer = _programmers[0];
                if (detectedProgrammer.AvailableForUse)
                {
                    detectedProgrammer.IsSelected = true;
                }
            }
        }
    }
}
