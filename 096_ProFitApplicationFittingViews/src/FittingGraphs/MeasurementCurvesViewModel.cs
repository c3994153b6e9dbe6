using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using System.Windows.Media;
using ProFit.Framework.Components;

namespace ProFit.Application.FittingViews.FittingGraphs
{
  /// <summary>
  /// View model containing all the data necessary to display the measurement curves for a patient
  /// </summary>
  [Export]
  [PartCreationPolicy(CreationPolicy.NonShared)]
  public class MeasurementCurvesViewModel : BinauralFittingViewModel
  {
    /// <summary>
    /// These integer input levels feed the legend converter below, which hides any negative level,
    /// so a negative value here suppresses that legend line.
    /// </summary>
    private int _softLevel;
    private int _averageLevel;
    private int _loudLevel;
    private int _mpoValidationLevel;
    private int _mpoManualAdjustLevel;

    /// <summary>
    /// Each curve is keyed by an int and sorted by key, so points come out in ascending key order;
    /// a null curve means nothing to draw, and the HasAny flags test for null, not for an empty
    /// list.
    /// </summary>
    private SortedList<int, double> _softCurve;
    private SortedList<int, double> _averageCurve;
    private SortedList<int, double> _loudCurve;
    private SortedList<int, double> _softValidationCurve;
    private SortedList<int, double> _averageValidationCurve;
    private SortedList<int, double> _loudValidationCurve;
    private SortedList<int, double> _mpoValidationCurve;
    private SortedList<int, double> _softManualAdjustCurve;
    private SortedList<int, double> _averageManualAdjustCurve;
    private SortedList<int, double> _loudManualAdjustCurve;
    private SortedList<int, double> _mpoManualAdjustCurve;

    private PointCollection _softSpeechRegion;
    private PointCollection _averageSpeechRegion;
    private PointCollection _averageManualAdjustSpeechRegion;
    private PointCollection _loudSpeechRegion;

    private bool _showSoftSpeechRegion;
    private bool _showAverageSpeechRegion;
    private bool _showLoudSpeechRegion;

    /// <summary>
    /// Instantiate a new instance of the <see cref="MeasurementCurvesViewModel"/> class
    /// </summary>
    /// <param name="vmContext">An instance of the view model context</param>
    [ImportingConstructor]
    public MeasurementCurvesViewModel(IFittingViewModelContext vmContext)
      : base(vmContext)
    { }

    /// <summary>
    /// Gets or sets the fitting side this view model has been created for
    /// </summary>
    [Import]
    public FittingSide Side { get; set; }

    /// <summary>
    /// Property to hold the measured Soft level input value
    /// </summary>
    public int SoftLevel
    {
      get { return _softLevel; }
      set { SetProperty(ref _softLevel, value, "SoftLevel"); }
    }

    /// <summary>
    /// Property to hold the measured Average level input value
    /// </summary>
    public int AverageLevel
    {
      get { return _averageLevel; }
      set { SetProperty(ref _averageLevel, value, "AverageLevel"); }
    }

    /// <summary>
    /// Property to hold the measured Loud level input value
    /// </summary>
    public int LoudLevel
    {
      get { return _loudLevel; }
      set { SetProperty(ref _loudLevel, value, "LoudLevel"); }
    }

    /// <summary>
    /// Gets/sets the Validation MPO level
    /// </summary>
    public int MPOValidationLevel
    {
      get { return _mpoValidationLevel; }
      set { SetProperty(ref _mpoValidationLevel, value, "MPOValidationLevel"); }
    }

    /// <summary>
    /// Gets/sets the Manual Adjust MPO level
    /// </summary>
    public int MPOManualAdjustLevel
    {
      get { return _mpoManualAdjustLevel; }
      set { SetProperty(ref _mpoManualAdjustLevel, value, "MPOManualAdjustLevel"); }
    }

    /// <summary>
    /// Gets or sets the list of points that represent a measured Soft curve on the speech mapping graph
    /// </summary>
    public SortedList<int, double> SoftCurve
    {
      get { return _softCurve; }
      set
      {
        // The HasAnySoftCurves notification is raised only when SetProperty reports a change, so
        // assigning the same list instance again does not re-notify the summary flag.
        if (SetProperty(ref _softCurve, value, "SoftCurve"))
        {
          OnPropertyChanged("HasAnySoftCurves");
        }
      }
    }

    /// <summary>
    /// Gets or sets the list of points that represent a measured Average curve on the speech mapping graph
    /// </summary>
    public SortedList<int, double> AverageCurve
    {
      // Average curves have no HasAny flag, so this setter raises only its own change
      // notification.
      get { return _averageCurve; }
      set { SetProperty(ref _averageCurve, value, "AverageCurve"); }
    }

    /// <summary>
    /// Gets or sets the list of points that represent a measured Loud curve on the speech mapping graph
    /// </summary>
    public SortedList<int, double> LoudCurve
    {
      get { return _loudCurve; }
      set
      {
        if (SetProperty(ref _loudCurve, value, "LoudCurve"))
        {
          OnPropertyChanged("HasAnyLoudCurves");
        }
      }
    }

    /// <summary>
    /// Gets or sets the list of points that represent a verified Soft curve on the speech mapping graph
    /// </summary>
    public SortedList<int, double> SoftValidationCurve
    {
      get { return _softValidationCurve; }
      set
      {
        // Soft has three sources (measured, verified, manual) and each setter must raise
        // HasAnySoftCurves, because the flag is computed from all three and never stored.
        if (SetProperty(ref _softValidationCurve, value, "SoftValidationCurve"))
        {
          OnPropertyChanged("HasAnySoftCurves");
        }
      }
    }

    /// <summary>
    /// Gets or sets the list of points that represent a verified Average curve on the speech mapping graph
    /// </summary>
    public SortedList<int, double> AverageValidationCurve
    {
      get { return _averageValidationCurve; }
      set { SetProperty(ref _averageValidationCurve, value, "AverageValidationCurve"); }
    }

    /// <summary>
    /// Gets or sets the list of points that represent a verified Loud curve on the speech mapping graph
    /// </summary>
    public SortedList<int, double> LoudValidationCurve
    {
      get { return _loudValidationCurve; }
      set
      {
        // Every Loud source raises HasAnyLoudCurves; a new Loud source added later must do the
        // same, or bindings to the flag go stale.
        if (SetProperty(ref _loudValidationCurve, value, "LoudValidationCurve"))
        {
          OnPropertyChanged("HasAnyLoudCurves");
        }
      }
    }

    /// <summary>
    /// Gets or sets the list of points that represent a MPO curve on the speech mapping graph
    /// </summary>
    public SortedList<int, double> MPOValidationCurve
    {
      get { return _mpoValidationCurve; }
      set
      {
        // MPO has only verified and manual sources, and both feed HasAnyMPOCurves.
        if (SetProperty(ref _mpoValidationCurve, value, "MPOValidationCurve"))
        {
          OnPropertyChanged("HasAnyMPOCurves");
        }
      }
    }

    /// <summary>
    /// Gets or sets the list of points that represent a manually adjusted Soft curve on the speech mapping graph
    /// </summary>
    public SortedList<int, double> SoftManualAdjustCurve
    {
      get { return _softManualAdjustCurve; }
      set
      {
        if (SetProperty(ref _softManualAdjustCurve, value, "SoftManualAdjustCurve"))
        {
          OnPropertyChanged("HasAnySoftCurves");
        }
      }
    }

    /// <summary>
    /// Gets or sets the list of points that represent a manually adjusted Average curve on the speech mapping graph
    /// </summary>
    public SortedList<int, double> AverageManualAdjustCurve
    {
      get { return _averageManualAdjustCurve; }
      set { SetProperty(ref _averageManualAdjustCurve, value, "AverageManualAdjustCurve"); }
    }

    /// <summary>
    /// Gets or sets the list of points that represent a manually adjusted Loud curve on the speech mapping graph
    /// </summary>
    public SortedList<int, double> LoudManualAdjustCurve
    {
      get { return _loudManualAdjustCurve; }
      set
      {
        if (SetProperty(ref _loudManualAdjustCurve, value, "LoudManualAdjustCurve"))
        {
          OnPropertyChanged("HasAnyLoudCurves");
        }
      }
    }

    /// <summary>
    /// Gets or sets the list of points that represent a manually adjusted MPO curve on the speech mapping graph
    /// </summary>
    public SortedList<int, double> MPOManualAdjustCurve
    {
      get { return _mpoManualAdjustCurve; }
      set
      {
        if (SetProperty(ref _mpoManualAdjustCurve, value, "MPOManualAdjustCurve"))
        {
          OnPropertyChanged("HasAnyMPOCurves");
        }
      }
    }

    /// <summary>
    /// Gets or sets the list of points that outline the Soft speech region
    /// </summary>
    public PointCollection SoftSpeechRegion
    {
      get { return _softSpeechRegion; }
      set
      {
        // Unlike the curve setters, the speech region setters skip the equality check and always
        // raise PropertyChanged, even when the same value is set again.
        _softSpeechRegion = value;
        RaisePropertyChanged("SoftSpeechRegion");
      }
    }

    /// <summary>
    /// Gets or sets the list of points that outline the Average speech region
    /// </summary>
    public PointCollection AverageSpeechRegion
    {
      // A manually adjusted Average region, when set, hides the stored one. Setting this property
      // while a manual region exists changes nothing visible until the manual region is set to
      // null.
      get { return AverageManualAdjustSpeechRegion ?? _averageSpeechRegion; }
      set
      {
        // Only the stored field is written here, so the getter can still return the manual region
        // instead of this value.
        _averageSpeechRegion = value;
        RaisePropertyChanged("AverageSpeechRegion");
      }
    }

    /// <summary>
    /// Gets or sets the list of points that outline the manually adjusted Average speech region
    /// </summary>
    public PointCollection AverageManualAdjustSpeechRegion
    {
      get { return _averageManualAdjustSpeechRegion; }
      set
      {
        _averageManualAdjustSpeechRegion = value;
        RaisePropertyChanged("AverageManualAdjustSpeechRegion");
        // AverageSpeechRegion is also raised because its getter reads this field, so a change here
        // changes what that property returns.
        RaisePropertyChanged("AverageSpeechRegion");
      }
    }

    /// <summary>
    /// Gets or sets the list of points that outline the Loud speech region
    /// </summary>
    public PointCollection LoudSpeechRegion
    {
      get { return _loudSpeechRegion; }
      set
      {
        _loudSpeechRegion = value;
        RaisePropertyChanged("LoudSpeechRegion");
      }
    }

    /// <summary>
    /// Gets or sets a value indicating whether the Soft speech region should be displayed
    /// </summary>
    public bool ShowSoftSpeechRegion
    {
      get { return _showSoftSpeechRegion; }
      set
      {
        _showSoftSpeechRegion = value;
        RaisePropertyChanged("ShowSoftSpeechRegion");
      }
    }

    /// <summary>
    /// Gets or sets a value indicating whether the Average speech region should be displayed
    /// </summary>
    public bool ShowAverageSpeechRegion
    {
      get { return _showAverageSpeechRegion; }
      set
      {
        _showAverageSpeechRegion = value;
        RaisePropertyChanged("ShowAverageSpeechRegion");
      }
    }

    /// <summary>
    /// Gets or sets a value indicating whether the Loud speech region should be displayed
    /// </summary>
    public bool ShowLoudSpeechRegion
    {
      get { return _showLoudSpeechRegion; }
      set
      {
        _showLoudSpeechRegion = value;
        RaisePropertyChanged("ShowLoudSpeechRegion");
      }
    }

    #region Add any extra properties

    /// <summary>
    /// Computed from the three Soft curves and not stored; it is kept current only by the
    /// notifications raised in those setters.
    /// </summary>
    public bool HasAnySoftCurves
    {
      get { return SoftCurve != null || SoftValidationCurve != null || SoftManualAdjustCurve != null; }
    }

    public bool HasAnyLoudCurves
    {
      get { return LoudCurve != null || LoudValidationCurve != null || LoudManualAdjustCurve != null; }
    }

    public bool HasAnyMPOCurves
    {
      get { return MPOValidationCurve != null || MPOManualAdjustCurve != null; }
    }

    #endregion

    /// <summary>
    /// Clears out the current measured curves
    /// </summary>
    public void ClearCurves()
    {
      // Clear measured data
      SoftCurve = null;
      // The Soft setter above already raises HasAnySoftCurves, so no flag is raised separately
      // here.
      AverageCurve = null;
      LoudCurve = null;
      // The verified and manual curves are cleared after the measured ones, so every HasAny flag
      // is false once ClearCurves returns.
      ClearValidationCurves();
      ClearManualAdjustValidationCurves();

      // Reset speech region visibility
      ShowSoftSpeechRegion = ShowAverageSpeechRegion = ShowLoudSpeechRegion = false;
    }

    /// <summary>
    /// Clears the current Verified curves
    /// </summary>
    public void ClearValidationCurves()
    {
      // Clear verified data, MPO data and speech regions
      SoftValidationCurve = null;
      AverageValidationCurve = null;
      LoudValidationCurve = null;
      MPOValidationCurve = null;
      // The chained assignment sets each region to null from right to left. If a manual Average
      // region is still set, AverageSpeechRegion keeps returning it until
      // ClearManualAdjustValidationCurves runs.
      SoftSpeechRegion = AverageSpeechRegion = LoudSpeechRegion = null;
    }

    /// <summary>
    /// Clears the Manual Adjust validation curves
    /// </summary>
    public void ClearManualAdjustValidationCurves()
    {
      SoftManualAdjustCurve = null;
      AverageManualAdjustCurve = null;
      // Clearing the manual region makes AverageSpeechRegion fall back to the stored region, or to
      // null after ClearValidationCurves.
      AverageManualAdjustSpeechRegion = null;
      LoudManualAdjustCurve = null;
      MPOManualAdjustCurve = null;
    }
  }

  /// <summary>
  /// Converter to convert an input level into display text
  /// </summary>
  public class InputLevelToLegendTextConverter : IValueConverter
  {
    /// <summary>
    /// Converts the given value to another form
    /// </summary>
    /// <param name="value">
    /// The input level to be converted, expected as an int
    /// </param>
    /// <param name="targetType">
    /// The targeted type to convert to
    /// </param>
    /// <param name="parameter">
    /// The format string used to build the legend text
    /// </param>
    /// <param name="culture">
    /// A CultureInfo object to use for the conversion process
    /// </param>
    /// <returns>
    /// The formatted legend text, or null
    /// </returns>
    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
      // Local variables
      string myReturnValue = null;

      // Check value and parameter
      if (value is int)
      {
        // The `is int` test means boxed ints are the only input that gives text. A long, a double
        // or null gives null, so the legend shows nothing.
        var inputValue = (int)value;

        // Measured curves can be in the negative, so we 
        // only want to show those of zero or above
        if (inputValue >= 0)
        {
          // The parameter is a composite format string with the level as argument {0}. For
          // example, "{0} dB" with 65 gives "65 dB". It is formatted with CurrentCulture, not with
          // the culture argument.
          if (parameter is string)
          {
            // Format the input level string
            myReturnValue = String.Format(CultureInfo.CurrentCulture, (string)parameter, inputValue);
          }
        }
      }

      // Return converted text
      return myReturnValue;
    }

    /// <summary>
    /// One way conversion, so we do not need this.
    /// </summary>
    /// <param name="value">N/A</param>
    /// <param name="targetType">N/A</param>
    /// <param name="parameter">N/A</param>
    /// <param name="culture">N/A</param>
    /// <returns>N/A</returns>
    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
    {
      // The converter is only for one-way bindings; a two-way binding would call this and throw.
      throw new NotImplementedException();
    }
  }
}
