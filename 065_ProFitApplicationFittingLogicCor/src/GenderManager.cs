/*
 * Keeps the client's gender in shared static state. GetGender overwrites the value from the
 * current office-system client whenever one is available and marks it as coming from the office
 * system. After that, SetGender refuses changes. Otherwise SetGender stores the value and raises
 * GenderChanged when it differs.
 */
using PRINOZO.TeldeLia.Definition.ProductStructures;
using ProFit.OfficeSystem;
using Shared.Framework.Components;
using System;

namespace ProFit.Application.FittingLogicCore
{
  public class GenderManager
  {
    /// <summary>
    /// Stays Undetermined until SetGender runs or an office-system client supplies a gender.
    /// </summary>
    private static Gender _Gender = Gender.Undetermined;
    private static object lockObj = new object();
    private static bool _GenderCameFromOfficeSystem;

    [WeakEvent("_GenderChanged")]
    public static event EventHandler GenderChanged
    {
      add { WeakMulticastDelegate<EventHandler>.Add(ref _GenderChanged, value); }
      remove { WeakMulticastDelegate<EventHandler>.Remove(ref _GenderChanged, value); }
    }

    private static WeakMulticastDelegate<EventHandler> _GenderChanged;

    public static void SetGender(Gender value)
    {
      // Nothing shown clears this flag, so once any GetGender call reads from the office system,
      // SetGender throws from then on.
      if (_GenderCameFromOfficeSystem)
      {
        throw new InvalidOperationException("Inspire cannot modify the gender read from the Office System");
      }
      if (_Gender != value)
      {
        _Gender = value;
        // GetGender's overwrite from the office system does not raise this event; only SetGender
        // does.
        _GenderChanged?.Invoke(null, EventArgs.Empty);
      }
    }

    /// <summary>
    /// Gets the gender
    /// </summary>
    public static Gender GetGender()
    {
      lock (lockObj)
      {
        // The office-system value is read on every call, not just the first.
        if (TryGetGenderFromOfficeSystem())
        {
          _GenderCameFromOfficeSystem = true;
        }

        return _Gender;
      }
    }

    /// <summary>
    /// Retrieves the gender value from OfficeSystem.
    /// Returns true if the gender was retrieved.
    /// </summary>
    private static bool TryGetGenderFromOfficeSystem()
    {
      if (OfficeSystemManager.CurrentRoot == null)
      {
        return false;
      }
      if (OfficeSystemManager.CurrentRoot.CurrentUser == null)
      {
        return false;
      }
      if (OfficeSystemManager.CurrentRoot.CurrentClient == null)
      {
        return false;
      }

      // Converts the client's gender value to this Gender type with a direct cast.
      _Gender = (Gender)OfficeSystemManager.CurrentRoot.CurrentClient.Gender;
      return true;
    }

  }
}
