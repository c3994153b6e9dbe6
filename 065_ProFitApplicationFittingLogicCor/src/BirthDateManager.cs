/*
 * Resolves the client's birth date from the current office-system client, or falls back to
 * DefaultBirthday when there is no user, no client or no recorded birth date. Results are cached
 * in static fields under a lock. BirthDateChanged is raised only when the resolved value differs
 * from the cached one. Age helpers, the pediatric checks and the age-group mapping all call
 * GetBirthDate, so each read re-resolves the date. The static constructor registers Reset with the
 * office-system root so that root can clear the cache.
 */
using ProFit.OfficeSystem;
using System;
using Shared.Framework.Components;

namespace ProFit.Application.FittingLogicCore
{
  public static class BirthDateManager
  {
    /// <summary>
    /// Used whenever no usable office-system birth date exists, and marked through
    /// _BirthdateIsDefault.
    /// </summary>
    public static readonly DateTime DefaultBirthday = new(1935,01,08);

    /// <summary>
    /// Average year length that counts leap years; 3652.5 elapsed days gives an age of exactly
    /// 10.0.
    /// </summary>
    private const double NUMBER_OF_DAYS_IN_YEAR = 365.25;

    static BirthDateManager()
    {
      // The reset callback is hooked only if OfficeSystemRoot.Instance exists when the class is
      // first touched.
      Reset();
      if (OfficeSystemRoot.Instance != null)
 
      {
        OfficeSystemRoot.Instance.ResetBirthday = Reset; 
      }
    }

    private static object lockObj = new object();

    private static bool _BirthDateCameFromOfficeSystem;
    public static void Reset()
    {
      // MinValue never matches a resolved date, because resolution excludes MinValue, so the next
      // GetBirthDate after a reset always raises BirthDateChanged.
      _BirthDate = DateTime.MinValue;
      _BirthdateIsDefault = false;
      _BirthDateCameFromOfficeSystem = false;
    }
    public static bool IsUsingDefaultBirthdate
    {
      get
      {
        // Resolves the date first so that the flag reflects the current client rather than a stale
        // value.
        GetBirthDate(true);
        return _BirthdateIsDefault;
      }
    }

    // The parameter is not used
    public static DateTime GetBirthDate(bool ignored)
    {
      // The lock makes the resolve, compare and update of the shared statics atomic, so concurrent
      // callers raise the change event only once per change.
      lock (lockObj)
      {
        DateTime birthDate;
        if (OfficeSystemManager.CurrentRoot?.CurrentUser == null || 
            OfficeSystemManager.CurrentRoot?.CurrentClient == null || 
            OfficeSystemManager.CurrentRoot.CurrentClient.BirthDate == DateTime.MinValue)
        {
          // Use the default birthday if we don't have a valid OfficeSystem birthday
          birthDate = DefaultBirthday;
          _BirthDateCameFromOfficeSystem = false;
          _BirthdateIsDefault = true;
        }
        else
        {
          var client = OfficeSystemManager.CurrentRoot.CurrentClient;
          birthDate = client.BirthDate;
          // An estimated birth date is still used, but it is not reported as coming from the
          // office system.
          _BirthDateCameFromOfficeSystem = !client.IsBirthDateEstimated;
          _BirthdateIsDefault = false;
        }

        // Make sure that birth date is not in future
        if (birthDate > DateTime.Now)
        {
          // Future dates are clamped to the current time, which gives an age of about zero rather
          // than a negative one.
          birthDate = DateTime.Now;
        }

        // Handlers receive a null sender, because the class is static.
        if (_BirthDate != birthDate)
        {
          _BirthDate = birthDate;
          _BirthDateChanged?.Invoke(null, new EventArgs());
        }

        return _BirthDate;
      }
    }

    public static double GetClientAgeInYears()
    {
      // Fractional age; a client exactly 18 × 365.25 days old gets 18.0.
      return (DateTime.Now - GetBirthDate(true)).TotalDays / NUMBER_OF_DAYS_IN_YEAR;
    }

    public static bool IsExperienceManagerSupported()
    {
      // Exactly 18.0 counts as supported, so this check and IsPediatric are always opposite.
      return GetClientAgeInYears() >= 18;
    }

    public static bool IsPediatric()
    {
      return GetClientAgeInYears() < 18;
    }

    public static PRINOZO.VirtualFitting.ComponentFramework.Data.PatientAgeGroup OfficeSystemPediatricGroup
    {
      get
      {
        // This uses whole calendar years from PatientAgeGroupFromBirthDate, not the fractional age
        // used by IsPediatric.
        return PatientAgeGroupFromBirthDate(GetBirthDate(false));
      }
    }

    /// <summary>
    /// True if FBC initialization is supported. The infant group is not allowed.
    /// </summary>
    public static bool IsFBCInitializationSupported
    {
      get { return OfficeSystemPediatricGroup != PRINOZO.VirtualFitting.ComponentFramework.Data.PatientAgeGroup.Infant; }
    }

    /// <summary>
    /// When the birthday changes, this event will be triggered.
    /// </summary>
    [WeakEvent("_BirthDateChanged")]
    public static event EventHandler BirthDateChanged
    {
      // Stores subscribers in the same _BirthDateChanged field that GetBirthDate invokes.
      add { WeakMulticastDelegate<EventHandler>.Add(ref _BirthDateChanged, value); }
      remove { WeakMulticastDelegate<EventHandler>.Remove(ref _BirthDateChanged, value); }
    }

    static private DateTime _BirthDate;
    static private bool _BirthdateIsDefault;
    static private WeakMulticastDelegate<EventHandler> _BirthDateChanged;

    /// <summary>
    /// Indicates if the birthdate came from the officesystem.
    /// </summary>
    public static bool BirthDateCameFromOfficeSystem => _BirthDateCameFromOfficeSystem;

    public static PRINOZO.VirtualFitting.ComponentFramework.Data.PatientAgeGroup PatientAgeGroupFromBirthDate(DateTime birthDate)
    {
      // Subtracts one if this year's birthday hasn't come yet. For example, checked one day before
      // the 14th birthday, 14 − 1 = 13 gives Teen. Bands: under 5 is Infant, 5–12 is Child, 13–17
      // is Teen, and 18 or over is Adult.
      int ageInYears = DateTime.Now.Year - birthDate.Year;
      if (DateTime.Now.Month < birthDate.Month ||
         (DateTime.Now.Month == birthDate.Month && DateTime.Now.Day < birthDate.Day))
        ageInYears--;

      if (ageInYears < 13)
        return ageInYears < 5 ? PRINOZO.VirtualFitting.ComponentFramework.Data.PatientAgeGroup.Infant : PRINOZO.VirtualFitting.ComponentFramework.Data.PatientAgeGroup.Child;
      else
        return ageInYears < 18 ? PRINOZO.VirtualFitting.ComponentFramework.Data.PatientAgeGroup.Teen : PRINOZO.VirtualFitting.ComponentFramework.Data.PatientAgeGroup.Adult;
    }
  }
}
