/*
 * Keeps a view model's active flag, optionally linked to an IIsActive source. Setting IsActive
 * writes through to the source, and the source's IsActiveChanged event updates the flag. Either
 * path runs SetActive or SetInactive only when the flag actually changes.
 */
using System;

namespace ProFit.Controls.General.WPF
{
  public class ViewModelBase : Zenrovio.Shared.Framework.MVVM.PropertyChangedViewModel
  {
    #region Fields

    private IIsActive _IsActive;
    private bool _Active;

    #endregion Fields

    #region Constructors

    /// <summary>
    /// A view model with no active-state source (the form the global views' view models call).
    /// </summary>
    public ViewModelBase() : this(null)
    {
    }

    public ViewModelBase(IIsActive isActive)
    {
      _IsActive = isActive;

      BindToActiveChanged();
    }

    #endregion Constructors

    #region Properties

    public bool IsActive
    {
      get { return _Active; }
      // If the source raises IsActiveChanged while being set, the handler switches the flag first
      // and the following SetActive call finds no change, so the hooks run once.
      set
      {
        if (_IsActive != null)
        {
          _IsActive.IsActive = value;
        }
        SetActive(value);
      }
    }

    #endregion Properties

    #region Methods

    private void SetActive(bool value)
    {
      if (_Active != value)
      {
        _Active = value;
        if (_Active)
        {
          SetActive();
        }
        else
        {
          SetInactive();
        }
      }
    }

    protected virtual void SetActive()
    {
    }

    protected virtual void SetInactive()
    {
    }

    private void active_IsActiveChanged(object sender, EventArgs e)
    {
      if (_IsActive != null)
      {
        bool isActive = _IsActive.IsActive;
        SetActive(isActive);
      }
    }

    private void BindToActiveChanged()
    {
      if (_IsActive != null)
      {
        _IsActive.IsActiveChanged += active_IsActiveChanged;
      }
    }

    #endregion Methods
  }
}
