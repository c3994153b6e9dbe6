/*
 * Holds the current category, complaint, action and side, and keeps them consistent through
 * setters that set one another. Changing the category clears the complaint and action and
 * collapses the new category's complaints. Setting an action looks up its complaint in the current
 * category. Setting a complaint that does not contain the current action clears the action. The
 * current category and complaint are watched, so when their Include turns false they are replaced
 * or cleared. Initialize must run before category events arrive.
 */
using PRINOZO.App.HearingAid.Services.ExpertAssistant;
using ProFit.Framework.Components;
using Zenrovio.Shared.Framework.MVVM;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;

namespace ProFit.Application.FittingViews.ExpertAssistant
{
  public class ExpertAssistantSelection : BaseNotifyPropertyChanged, IDisposable
  {
    /// <summary>
    /// Set while the Action setter assigns Complaint, so the Complaint setter does not clear the
    /// action being set.
    /// </summary>
    private bool _updatingAction;
    ExpertAssistantComplaintFilter? _filter;
    private bool _filterChanging;
    List<CategoryViewModel> _categories;

    ActionViewModel _action;
    public ActionViewModel Action
    {
      get
      {
        return _action;
      }
      set
      {
        if (!object.Equals(_action, value))
        {
          // The old action is deselected before the new one is marked, so at most one action shows
          // as selected.
          if (_action != null)
          {
            _action.IsSelected = false;
          }

          _updatingAction = true;
          // Only the current Category is searched; an action from another category leaves
          // Complaint null.
          Complaint = FindComplaint(value);
          _updatingAction = false;

          SetProperty(ref _action, value);

          if (_action != null)
          {
            _action.IsSelected = true;
          }
        }
        // Raised on every set, even when the value did not change.
        OnPropertyChanged(nameof(ActionSelected));
      }
    }

    private ComplaintViewModel FindComplaint(ActionViewModel action)
    {
      foreach (var complaint in Category.Complaints)
      {
        if (complaint.Actions.Contains(action))
        {
          return complaint;
        }
      }

      return null;
    }

    public Boolean ActionSelected
    {
      get
      {
        return _action != null;
      }
    }

    ComplaintViewModel _complaint;
    public ComplaintViewModel Complaint
    {
      get
      {
        return _complaint;
      }
      set
      {
        var oldValue = _complaint;
        if (SetProperty(ref _complaint, value))
        {
          if (oldValue is INotifyPropertyChanged oldNotify)
          {
            oldNotify.PropertyChanged -= OnComplaintPropertyChanged;
          }
          if (value is INotifyPropertyChanged newNotify)
          {
            newNotify.PropertyChanged += OnComplaintPropertyChanged;
          }

          // Example: with action X selected, choosing a complaint whose Actions lack X sets Action
          // to null.
          if (!_updatingAction && Action != null && (value == null || !value.Actions.Contains(Action)))
          {
            Action = null;
          }
        }
      }
    }

    private void OnComplaintPropertyChanged(object sender, PropertyChangedEventArgs e)
    {
      if (sender is ComplaintViewModel complaint && !complaint.Include)
      {
        // An excluded complaint is dropped, which through the setter also clears Action.
        Complaint = null;
      }
    }

    CategoryViewModel _category;
    public CategoryViewModel Category
    {
      get
      {
        return _category;
      }
      set
      {
        CategoryViewModel oldValue = _category;
        // The complaint is cleared before the comparison, so assigning the same category still
        // clears it.
        Complaint = null;
        if (SetProperty(ref _category, value))
        {
          if (oldValue is INotifyPropertyChanged oldNotify)
          {
            oldNotify.PropertyChanged -= OnCategoryPropertyChanged;
          }
          if (value is INotifyPropertyChanged newValue)
          {
            newValue.PropertyChanged += OnCategoryPropertyChanged;
            foreach (var complaint in value.Complaints)
            {
              // Complaints of the newly selected category start collapsed.
              complaint.IsExpanded = false;
            }
          }
          Action = null;
        }
      }
    }

    private void OnCategoryPropertyChanged(object sender, PropertyChangedEventArgs e)
    {
      if (sender is CategoryViewModel category && !category.Include)
      {
        // Falls back to the first included category, or null if none is included.
        Category = _categories.FirstOrDefault(f => f.Include);
      }
    }

    FittingSide _Side;
    public FittingSide Side
    {
      get 
      {
        return _Side;
      }
      set 
      {
        SetProperty(ref _Side, value);
      }
    }

    internal void Initialize(List<CategoryViewModel> categories)
    {
      // Kept for the fallback in OnCategoryPropertyChanged.
      _categories = categories;
      Category = categories.FirstOrDefault(f => f.Include);
    }

    public bool FilterChanging
    {
      get { return _filterChanging; }
    }

    public ExpertAssistantComplaintFilter? Filter
    {
      get { return _filter; }
      set
      {
        // FilterChanging is true while the Filter change is being raised, so handlers reacting to
        // Filter can see it.
        _filterChanging = true;
        OnPropertyChanged(nameof(FilterChanging));
        if (SetProperty(ref _filter, value))
        {
          _filterChanging = false;
          OnPropertyChanged(nameof(FilterChanging));
        }
        else
        {
          _filterChanging = false;
        }
      }
    }

    public void Dispose()
    {
      // Unsubscribes from the current complaint and category so they stop calling this object
      // after disposal.
      if (_complaint is INotifyPropertyChanged complaintNotify)
      {
        complaintNotify.PropertyChanged -= OnComplaintPropertyChanged;
      }
      if (_category is INotifyPropertyChanged categoryNotify)
      {
        categoryNotify.PropertyChanged -= OnCategoryPropertyChanged;
      }
      _categories = null;
      _complaint = null;
      _category = null;
      _action = null;

      GC.SuppressFinalize(this);
    }
  }
}
