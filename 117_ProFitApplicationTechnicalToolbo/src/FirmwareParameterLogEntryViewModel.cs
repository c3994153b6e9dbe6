/*
 * Provides one row of a firmware parameter log view: a parameter name, its value rendered as text,
 * and a selection flag. The key/value constructor fills a normal entry. The parameterless
 * constructor makes a separator row stamped with the current local time, which marks a new
 * transaction. GetStringValue renders multi-tone values as several lines, flattens enumerables
 * into comma-separated text and uses ToString for everything else.
 */
namespace ProFit.Application.TechnicalToolbox;

using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Text;

using PRINOZO.Common.ComponentFramework.Data;

using Zenrovio.Shared.Framework.MVVM;

public class FirmwareParameterLogEntryViewModel : ViewModelBase
{
    private bool _isSelected;

    public string ParameterName { get; }

    public string ParameterValue { get; }

    public bool IsSelected
    {
        get => _isSelected;
        set => SetProperty(ref _isSelected, value);
    }

    public FirmwareParameterLogEntryViewModel(KeyValuePair<ParameterIdentifier, object> parameterNameAndValue)
    {
        this.ParameterName = parameterNameAndValue.Key.ToString();
        this.ParameterValue = this.GetStringValue(parameterNameAndValue.Value);
    }

    public FirmwareParameterLogEntryViewModel()
    {
        // "T" is the current culture's long time pattern, so the stamp shows time of day only.
        this.ParameterName = $"======= {DateTimeOffset.Now.ToLocalTime().ToString("T", CultureInfo.CurrentCulture)} - New Transaction =======";
        this.ParameterValue = $"-";
    }

    private string GetStringValue(object value)
    {
        if (value == null)
        {
            return string.Empty;
        }

        // MultiTone is tested before the generic enumerable branch, so it always gets its
        // multi-line layout of level, index and one tab-indented frequency per line.
        if (value is MultiTone multiTone)
        {
            StringBuilder sb = new StringBuilder();
            sb.AppendLine(System.Globalization.CultureInfo.InvariantCulture, $"Level: {multiTone.Level}");
            sb.AppendLine(System.Globalization.CultureInfo.InvariantCulture, $"Frequency Index: {multiTone.FrequencyIndex}");

            sb.AppendLine(System.Globalization.CultureInfo.InvariantCulture, $"Frequencies: ");

            foreach (var freq in multiTone.Frequencies)
            {
                sb.AppendLine(System.Globalization.CultureInfo.InvariantCulture, $"\t{freq}");
            }

            return sb.ToString();
        }
        else if (value is IEnumerable valueList)
        {
            IEnumerator en = valueList.GetEnumerator();
            List<string> returnList = new List<string>();

            while (en.MoveNext())
            {
                object? valueInner = en.Current;
                // Elements are formatted recursively, so nested collections flatten into one list.
                // A null element becomes an empty entry; for example, [1, null, 3] gives "1, , 3".
                returnList.Add(GetStringValue(valueInner));
            }

            return string.Join(", ", returnList);
        }
        else
        {
            return value.ToString();
        }
    }
}
