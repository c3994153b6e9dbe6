/*
 * Combines the categories of the left and right hearing aid services into one sorted, filtered
 * list for the Expert Assistant, and runs the selected action with undo tracking. Categories from
 * both sides are paired by NameStringKey. Property-changed handlers on categories, complaints and
 * actions pass the user's clicks into the shared ExpertAssistantSelection, and its Filter is
 * copied back into both services. ApplyCommand wraps each action in an undo transaction and adds a
 * history entry only when the undo stack grew. OnUndoStackChanged compares undo stack counts so
 * that _fullHistoryList, HistoryList and _redoStack follow undos and redos made elsewhere.
 * ExpertAssistantResultViewModel merges a left and a right result into one message key and side.
 */
using PRINOZO.App.HearingAid.Services.ExpertAssistant;
using PRINOZO.App.Resources.Main;
using PRINOZO.TeldeLia.ComponentFramework.Data;
using PRINOZO.VirtualFitting.HearingAid;
using Zenrovio.Shared.Framework.MVVM;
using Zenrovio.Shared.Controls.WPF;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Data;
using System.Windows.Input;
using ProFit.DataTracking;
using ProFit.Framework.Undo;
using PRINOZO.App.HearingAid;
using System.Globalization;
using System.Linq;
using PRINOZO.Common.Serialization;
using System.IO;
using ProFit.Framework.Components;
using ProFit.Application.FittingLogicCore;

namespace ProFit.Application.FittingViews.ExpertAssistant
{
  public class ExpertAssistantModel : PropertyChangedViewModel
  {
    private IEventTransactionManager _eventTransactionManager;
    /// <summary>
    /// Undo stack count recorded at the end of the last OnUndoStackChanged call; a smaller count on
    /// the next call means an undo happened. ClearHistoryList resets it to 0.
    /// </summary>
    private int _undoStackCount;

    public event EventHandler HistoryListChanged;

    /// <summary>
    /// Default view over Categories, filtered by IncludeCategory and refreshed whenever any source
    /// category raises PropertyChanged.
    /// </summary>
    private readonly CollectionView CollectionView;
    private readonly ExpertAssistantService _left;
    private readonly ExpertAssistantService _right;

    private bool _LaunchMediaPlayerAutomatically;
    private bool _shouldScrollToTop;
    /// <summary>
    /// Newest-first mirror of the undo stack. Entries with a null Action stand for changes made
    /// outside ApplyCommand; HistoryList holds only the entries that have an Action, in the same
    /// order.
    /// </summary>
    private List<HistoryViewModel> _fullHistoryList;
    /// <summary>
    /// Entries taken off by undo, newest on top, so a redo can put them back; a new applied action
    /// clears it.
    /// </summary>
    private Stack<HistoryViewModel> _redoStack;

    /// <summary>
    /// Both services are always built, even when an aid is null, so the Filter handler can write to
    /// both.
    /// </summary>
    public ExpertAssistantModel(IVirtualHearingAid left, IVirtualHearingAid right, IUndoService undoService, Action<ExpertAssistantCustomAction> customCallback, IEventTransactionManager eventTransactionManager, int presetIndex)
    {
      _eventTransactionManager = eventTransactionManager;
      PresetIndex = presetIndex;
      var selection = new ExpertAssistantSelection();
      var leftService = new ExpertAssistantService(left, customCallback);
      var rightService = new ExpertAssistantService(right, customCallback);

      // Keyed by NameStringKey; a duplicate key within the left side would make Add throw.
      var leftCategories = new Dictionary<String, IExpertAssistantCategory>();
      var categories = new List<CategoryViewModel>();

      if (left != null)
      {
        foreach (var category in leftService.Categories)
        {
          var notifyPropertyChanged = category as INotifyPropertyChanged;
          if (notifyPropertyChanged != null) {
            notifyPropertyChanged.PropertyChanged += OnCategoryPropertyChanged;
          }

          leftCategories.Add(category.NameStringKey, category);
        }
      }

      if (right != null)
      {
        foreach (var category in rightService.Categories)
        {
          var notifyPropertyChanged = category as INotifyPropertyChanged;
          if (notifyPropertyChanged != null) {
            notifyPropertyChanged.PropertyChanged += OnCategoryPropertyChanged;
          }

          // Example: left has A and B, right has B and C. B becomes one paired entry, C a
          // right-only entry, and A stays in leftCategories to become a left-only entry below.
          if (leftCategories.TryGetValue(category.NameStringKey, out var leftCategory))
          {
            categories.Add(new CategoryViewModel(selection, leftCategory, category, presetIndex));
            leftCategories.Remove(category.NameStringKey);
          }
          else
          {
            categories.Add(new CategoryViewModel(selection, null, category, presetIndex));
          }
        }
      }

      foreach (var category in leftCategories.Values)
      {
        categories.Add(new CategoryViewModel(selection, category, null, presetIndex));
      }

      // Sorted by Text so the order does not depend on which side a category came from.
      categories = new List<CategoryViewModel>(categories.OrderBy(f => f.Text));
      selection.Initialize(categories);
      selection.PropertyChanged += OnSelectionPropertyChanged;
      Selection = selection;

      // GetDefaultView returns the view WPF shares for this list, so the filter also applies to
      // bindings that use the list's default view.
      CollectionView = (CollectionView)CollectionViewSource.GetDefaultView(categories);

      CollectionView.Filter = IncludeCategory;

      Categories = categories;
      // Every complaint and action is subscribed so that clicks in the tree reach Selection and
      // the command states.
      foreach(CategoryViewModel category in Categories)
      {
        foreach(ComplaintViewModel complaint in category.Complaints)
        {
          complaint.PropertyChanged += OnComplaintPropertyChanged;
          foreach (ActionViewModel action in complaint.Actions)
          {
            action.PropertyChanged += OnActionPropertyChanged;
          }
        }
      }
      _left = leftService;
      _right = rightService;
      _fullHistoryList = new List<HistoryViewModel>();
      _redoStack = new Stack<HistoryViewModel>();
      HistoryList = new List<HistoryViewModel>();
      // List<T> raises no change events, so every change to HistoryList must be followed by
      // RefreshHistoryList to update this view.
      _historyListView = (CollectionView)CollectionViewSource.GetDefaultView(HistoryList);
    }

    /// <summary>
    /// Read from GlobalFittingData.Instance on every access rather than cached.
    /// </summary>
    private IUndoManager UndoManager
    {
      get
      {
        return GlobalFittingData.Instance.UndoMgr;
      }
    }

    /// <summary>
    /// Must be called after each change to the undo stack. Both stacks empty clears all history. A
    /// lower count than before is an undo, and the newest entry moves onto _redoStack. Otherwise,
    /// with no pending redo entry, a change made elsewhere adds a null-Action placeholder. With a
    /// pending redo entry, it is a redo and that entry is popped back. Example: after one apply the
    /// count is 1; an undo makes it 0, so the entry moves to _redoStack; a redo makes it 1 and pops
    /// it back.
    /// </summary>
    public void OnUndoStackChanged()
    {
      // ApplyCommand updates the lists itself, so the bookkeeping is skipped while it runs. The
      // count at the end is still recorded, so the applied change becomes part of the baseline.
      if (!_applying)
      {
        if (UndoManager.RedoStack.Count() == 0 && UndoManager.UndoStack.Count() == 0)
        {
          ClearHistoryList();
        }
        else if (_undoStackCount > UndoManager.UndoStack.Count())
        {
          if (_fullHistoryList.Count > 0)
          {
            _redoStack.Push(_fullHistoryList[0]);
            // Because HistoryList is the Action-only subsequence in the same order, an entry with
            // an Action at the front of the full list is also at the front of HistoryList.
            if (_fullHistoryList[0].Action != null)
            {
              HistoryList.RemoveAt(0);
            }
            _fullHistoryList.RemoveAt(0);
          }
          else
          {
            // A placeholder is pushed so that a later redo still has an entry to pop.
            _redoStack.Push(new HistoryViewModel(null, Selection.Side));
          }
        }
        else if (_redoStack.Count == 0)
        {
          _fullHistoryList.Insert(0, new HistoryViewModel(null, Selection.Side));
        }
        else
        {
          var historyNode = _redoStack.Pop();
          _fullHistoryList.Insert(0, historyNode);
          if (historyNode.Action != null)
          {
            HistoryList.Insert(0, historyNode);
          }
        }
      }
      RefreshHistoryList();
      _undoStackCount = UndoManager.UndoStack.Count();
    }

    private void OnComplaintPropertyChanged(object sender, PropertyChangedEventArgs e)
    {
      var complaint = sender as ComplaintViewModel;
      if (complaint != null)
      {
        if (e.PropertyName == "IsSelected")
        {
          if (complaint.IsSelected)
          {
            // IsSelected is reset to false afterwards, so the next click on the same complaint
            // raises the change again.
            complaint.IsExpanded = true;
            Selection.Complaint = complaint;
            complaint.IsSelected = false;
          }
        }
        else if (e.PropertyName == "IsExpanded" && complaint.IsExpanded)
        {
          // Expanding a complaint selects its first action, or null if it has none.
          Selection.Action = complaint.Actions.FirstOrDefault();
        }
      }
    }

    private void OnActionPropertyChanged(object sender, PropertyChangedEventArgs e)
    {
      var action = sender as ActionViewModel;
      if (action != null && e.PropertyName == "IsSelected")
      {
        if(action.IsSelected)
        {
          Selection.Action = action;
          // A fresh action selection clears any message left by a failed apply.
          ErrorMessage = String.Empty;
        }

        ((DelegateCommand)ApplyCommand).FireCanExecuteChanged();
      }
    }

    private void OnCategoryPropertyChanged(object sender, PropertyChangedEventArgs e)
    {
      if (sender is IExpertAssistantCategory)
      {
        CollectionView.Refresh();
      }
    }

    public List<CategoryViewModel> Categories { get; }
    public ExpertAssistantSelection Selection { get; }

    /// <summary>
    /// Filter for CollectionView: it hides anything that is not a CategoryViewModel and any
    /// category whose Include is false.
    /// </summary>
    private bool IncludeCategory(object obj)
    {
      var category = obj as CategoryViewModel;
      return (category != null && category.Include);
    }

    public bool LaunchMediaPlayerAutomatically
    {
      get
      {
        return _LaunchMediaPlayerAutomatically;
      }
      set 
      {
        SetProperty(ref _LaunchMediaPlayerAutomatically, value);
      }
    }

    public bool ShouldScrollToTop
    {
      get
      {
        return _shouldScrollToTop;
      }
      set
      {
        SetProperty(ref _shouldScrollToTop, value);
      }
    }

    private CollectionView _historyListView { get; }
    public List<HistoryViewModel> HistoryList { get; }


    private void OnSelectionPropertyChanged(object sender, PropertyChangedEventArgs e)
    {
      // Only Filter changes are forwarded, and each side's service receives the same value.
      if (sender is ExpertAssistantSelection ea &&
        e.PropertyName == nameof(ExpertAssistantSelection.Filter))
      {
        _left.ComplaintFilter = ea.Filter;
        _right.ComplaintFilter = ea.Filter;
      }
    }

    private bool _enabled = true;
    public bool Enabled
    {
      get { return _enabled; }
      set { SetProperty(ref _enabled, value); }
    }

    public int PresetIndex { get; set; }
    
    /// <summary>
    /// True while ApplyCommand runs; checked by OnUndoStackChanged.
    /// </summary>
    bool _applying;
    private ICommand _applyCommand;

    private DORMEREX2Translations _englishDORMEREX2Translations;
    /// <summary>
    /// Created on first use with the "en" language, so tracking records complaint and action names
    /// in English whatever the display language.
    /// </summary>
    private DORMEREX2Translations EnglishDORMEREX2Translations
    {
      get
      {
        return _englishDORMEREX2Translations ??= new DORMEREX2Translations(
          "Default",
          "en",
          Path.Combine(TeldeLiaDataPath.CommonInstance.GetCommonDataPath(), "DORMEREX2Translations"));
      }
    }

    private string TranslateToEnglish(string stringKey)
    {
      return EnglishDORMEREX2Translations.GetString(stringKey);
    }

    /// <summary>
    /// Command that applies the selected Expert Assistant action.
    /// </summary>
    public ICommand ApplyCommand
    {
      get
      {
        // Can execute only when an action is selected and its CanApply is true. ActionViewModel
        // IsSelected changes ask WPF to check this again.
        return _applyCommand ??= new DelegateCommand(
          f =>
          {
            if (Selection.Action != null)
            {
              _applying = true;
              try
              {
                // Selection.Complaint is set by the Action setter to the complaint that contains
                // this action.
                string complaintNameEn = TranslateToEnglish(Selection.Complaint.Complaint.NameStringKey);
                string actionNameEn = TranslateToEnglish(Selection.Action.Action.NameStringKey);
                ApplicationCursorManager.SetCursor(CursorType.Wait);
                TrackData.ExpertAssistant(string.Format(CultureInfo.InvariantCulture, "{0} - {1}", complaintNameEn, actionNameEn));
                // Count taken before the transaction, to tell afterwards whether the action
                // produced any undoable change.
                int count = UndoManager.UndoStack.Count();
                UndoManager.UndoTransactionBegin(Selection.Action.UndoText);
                var result = Selection.Action.Apply(Selection.Side, PresetIndex);
                if (result.Successful)
                {
                  UndoManager.UndoTransactionEnd();

                  //I need to check if the action generated more than one "change" that we can undo
                  //because we don't want to consider it a "big deal" if no changes were made.
                  if (UndoManager.UndoStack.Count() != count)
                  {
                    // Two separate HistoryViewModel instances go into the two lists. A new change
                    // makes the earlier redo entries meaningless, so the redo stack is cleared.
                    HistoryList.Insert(0, new HistoryViewModel(Selection.Action, result.Side));
                    _fullHistoryList.Insert(0, new HistoryViewModel(Selection.Action, result.Side));
                    _redoStack.Clear();
                    RefreshHistoryList();
                  }
                }
                else
                {
                  // On failure the translated message is shown and the transaction is rolled back,
                  // so partial changes are discarded. RefreshHistoryList is not called here,
                  // because it would clear the message.
                  ErrorMessage = UITranslator.GetString(result.MessageStringKey);
                  UndoManager.UndoTransactionRollBack();
                }
              }
              catch
              {
                throw;
              }
              finally
              {
                // Runs even when Apply throws, so the wait cursor and the _applying flag never
                // stay set.
                ApplicationCursorManager.RestoreFromCursor(CursorType.Wait);
                _applying = false;
              }
            }
          },
          f => Selection.Action != null && Selection.Action.Action.CanApply);
      }
    }

    private string _errorMessage;
    public string ErrorMessage
    {
      get
      {
        return _errorMessage;
      }
      set
      {
        SetProperty(ref _errorMessage, value);
      }
    } 

    private ICommand _rollbackCommand;
    public ICommand RollbackCommand
    {
      get
      {
        // Undoes inside a binaural event transaction and records the undo with TrackData. Enabled
        // only while HistoryList has entries.
        return _rollbackCommand ??= new DelegateCommand(
          f =>
          {
            try
            {
              using (_eventTransactionManager.CreateBinauralEventTransaction(null))
              {
                TrackData.UndoExpertAssistantAdjustment();
                UndoManager.Undo(0);
              }
            }
            catch
            {
              throw;
            }
            RefreshHistoryList();
          },
          f => HistoryList.Count > 0);
      }
    }

    /// <summary>
    /// Empties all three lists and resets the count baseline to match an empty undo stack.
    /// </summary>
    internal void ClearHistoryList()
    {
      _redoStack.Clear();
      _fullHistoryList.Clear();
      HistoryList.Clear();
      _undoStackCount = 0;
      RefreshHistoryList();
    }

    /// <summary>
    /// Each refresh clears ErrorMessage, refreshes the history view, asks WPF to check
    /// RollbackCommand again, and tells HistoryListChanged subscribers.
    /// </summary>
    private void RefreshHistoryList()
    {
      ErrorMessage = string.Empty;
      _historyListView.Refresh();
      ((DelegateCommand)RollbackCommand).FireCanExecuteChanged();
      HistoryListChanged?.Invoke(this, EventArgs.Empty);
    }
  }
  /// <summary>
  /// Merges per-side results. A missing side takes the other side's message. If either side
  /// succeeded, the message is empty. If both failed, the left message is kept only when it is the
  /// NoFurtherAdjustments key; otherwise the right one is used.
  /// </summary>
  public class ExpertAssistantResultViewModel
  {
    public ExpertAssistantResultViewModel(ExpertAssistantActionResult left, ExpertAssistantActionResult right)
    {
      Left = left;
      Right = right;
      if (left == null)
      {
        MessageStringKey = right.MessageStringKey;
      }
      else if (right == null)
      {
        MessageStringKey = left.MessageStringKey;
      }
      else if (left.Successful || right.Successful)
      {
        MessageStringKey = String.Empty;
      }
      else if (left.MessageStringKey == "Fitting_ExpertAssistant_ExpertAssistantManager_NoFurtherAdjustments")
      {
        MessageStringKey = left.MessageStringKey;
      }
      else
      {
        MessageStringKey = right.MessageStringKey;
      }

      // Left and right both successful gives Binaural, only left gives Left, only right gives
      // Right, and neither gives None.
      Side = left?.Successful == true
        ? right?.Successful == true
          ? FittingSide.Binaural
          : FittingSide.Left
        : right?.Successful == true
          ? FittingSide.Right
          : FittingSide.None;
    }

    public FittingSide Side { get; }
    public String MessageStringKey { get; }
    public ExpertAssistantActionResult Left { get; }
    public ExpertAssistantActionResult Right { get; }
    /// <summary>
    /// True when at least one side succeeded.
    /// </summary>
    public Boolean Successful => Left?.Successful == true || Right?.Successful == true;
  }
}
