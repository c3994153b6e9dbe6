using System;
using System.Collections;
using ProFit.Framework.Components;
using ProFitStringEnums;
using System.Globalization;
using System.Reflection;
using Zenrovio.Shared.Framework.MVVM;

namespace ProFit.Framework.UnhandledExceptions;

/// <summary>
///     Represents the ProFitExceptionViewModel class.
/// </summary>
public class ProFitExceptionViewModel : PropertyChangedViewModel
{
    /// <summary>
    /// Backing field for Exception
    /// </summary>
    private readonly Exception _exception;

    /// <summary>
    ///     Backing field for SelectedException
    /// </summary>
    private Exception? _selectedException;

    /// <summary>
    ///     Backing field for the OK command
    /// </summary>
    private DelegateCommand? _okCommand;

    /// <summary>
    ///     Backing field for the Copy command
    /// </summary>
    private DelegateCommand? _copyToClipboardCommand;

    /// <summary>
    ///     Backing field for Title
    /// </summary>
    private string _title = UITranslator.GetString(ProFitStringKeys.UnexpectedErrorOpx);

    /// <summary>
    /// Initializes a new instance of the <see cref="ProFitExceptionViewModel"/> class.
    /// </summary>
    /// <param name="exception">The exception to display.</param>
    /// <param name="reportAProblemButtonCommand">The command associated with the 'Report a Problem' button.</param>
    public ProFitExceptionViewModel(Exception exception, IButtonCommand? reportAProblemButtonCommand)
    {
        // Must not be null; Exceptions and several properties dereference it without checks.
        this._exception = exception;

        // Creates a command button with the provided command.
        ReportAProblemButton = new CommandButtonViewModel<IButtonCommand>(reportAProblemButtonCommand!, null!, null!, null!, null!, (o) =>
        {
            // The view is closed before the report command runs, so the report flow starts after
            // the error screen is gone.
            PerformClose?.Invoke();
            reportAProblemButtonCommand!.Execute(o);
        }, null!);

        // Selects the outermost exception, which is always the first entry.
        SelectedException = Exceptions.FirstOrDefault();
    }

    /// <summary>
    /// Gets the list of exceptions.
    /// </summary>
    public List<Exception> Exceptions
    {
        // Rebuilt on every read, so callers get a new list each time and it always reflects the
        // current inner-exception chain.
        get
        {
            var exceptionList = new List<Exception>();
            exceptionList.Add(_exception);

            // Walks the InnerException chain only; exceptions inside an AggregateException's
            // InnerExceptions besides the first are not listed.
            for (var currentException = _exception; currentException.InnerException != null; currentException = currentException.InnerException)
            {
                exceptionList.Add(currentException.InnerException);
            }

            return exceptionList;
        }
    }

    /// <summary>
    /// Gets or sets the property value for the selected exception
    /// </summary>
    public Exception? SelectedException
    {
        get => _selectedException;
        set
        {
            _selectedException = value;
            // The dependent display properties are computed from the selection, so each must be
            // notified when it changes.
            RaisePropertyChanged(nameof(SelectedException));
            RaisePropertyChanged(nameof(SelectedExceptionType));
            RaisePropertyChanged(nameof(SelectedExceptionTargetMethod));
            RaisePropertyChanged(nameof(SelectedExceptionOtherInformation));
        }
    }

    /// <summary>
    ///     Gets or sets the value of the PerformClose
    /// </summary>
    public Action? PerformClose { get; set; }

    /// <summary>
    ///     Gets or sets the value of the Title
    /// </summary>
    public string Title
    {
        // A MissingMethodException or TypeLoadException anywhere in the chain replaces the title
        // and subtitle, ignoring any value set through the setter.
        get => StackTraceContainsSpecialErrors ? UITranslator.GetString(ProFitStringKeys.ExceptionTitleMissingMethodOrType) : _title;
        set => _title = value;
    }

    /// <summary>
    ///     Gets the value of the Subtitle
    /// </summary>
    public string Subtitle => StackTraceContainsSpecialErrors ? (UITranslator.GetString(ProFitStringKeys.ExceptionSubtitleMissingMethodOrType)) : (UITranslator.GetString(ProFitStringKeys.UnexpectedErrorArjv));

    /// <summary>
    ///     Gets the type of the exception.
    /// </summary>
    public string ExceptionType => _exception.GetType().ToString();

    /// <summary>
    ///     Gets the message property value.
    /// </summary>
    public string Message => _exception.Message;

    /// <summary>
    ///     Gets the <see cref="CommandButtonViewModel{T}"/> object.
    /// </summary>
    public CommandButtonViewModel<IButtonCommand> ReportAProblemButton { get; init; }

    /// <summary>
    ///     Gets the command to perform the 'Ok' button click.
    /// </summary>
    public System.Windows.Input.ICommand OkCommand => _okCommand ?? (_okCommand = new DelegateCommand(ExecuteOk));

    /// <summary>
    ///     Executes the OK command.
    /// </summary>
    /// <param name="parameter">The parameter.</param>
    private void ExecuteOk(object? parameter)
    {
        PerformClose?.Invoke();
    }

    /// <summary>
    ///     Gets the command for copying data to the clipboard.
    /// </summary>
    public System.Windows.Input.ICommand CopyToClipboardCommand => _copyToClipboardCommand ?? (_copyToClipboardCommand = new DelegateCommand(ExecuteCopyToClipboard));

    /// <summary>
    ///     Performs the execute copy to clipboard operation.
    /// </summary>
    /// <param name="parameter">The parameter.</param>
    private void ExecuteCopyToClipboard(object? parameter)
    {
        // Passing true keeps the data on the clipboard after the application exits.
        System.Windows.Clipboard.SetDataObject(FormatExceptionPartOfEmail(), true);
    }

    /// <summary>
    /// Gets the type of the selected exception.
    /// </summary>
    public string SelectedExceptionType => SelectedException!.GetType().ToString();

    /// <summary>
    ///     Gets a string representation of the target method for the selected exception.
    /// </summary>
    public string SelectedExceptionTargetMethod
    {
        get
        {
            try
            {
                // Any missing link (no target site, no declaring type) throws inside the try and
                // yields an empty string instead of failing the binding.
                return "[" + SelectedException!.TargetSite!.DeclaringType!.Assembly.GetName().Name + "]" + SelectedException.TargetSite.DeclaringType?.ToString() + "::" + SelectedException.TargetSite.Name + "()";
            }
            catch
            {
                return string.Empty;
            }
        }
    }

    /// <summary>
    ///     Gets a string representation of any other information for the selected exception.
    /// </summary>
    public string SelectedExceptionOtherInformation
    {
        get
        {
            // Each custom property becomes "Name:  value" followed by a separator line; null
            // values were already replaced with "<null>".
            var otherInformation = string.Empty;
            var customExceptionInfo = GetCustomExceptionInfo(SelectedException!);

            var customExceptionInfoEnumerator = customExceptionInfo.GetEnumerator();
            while (customExceptionInfoEnumerator.MoveNext())
            {
                // Hashtable order is not defined, so the order of entries here may vary between
                // runs.
                otherInformation += customExceptionInfoEnumerator.Key + ":  ";

                if (customExceptionInfoEnumerator.Value != null)
                {
                    otherInformation += customExceptionInfoEnumerator.Value;
                }

                otherInformation += Environment.NewLine + "------------------" + Environment.NewLine;
            }

            return otherInformation;
        }
    }

    /// <summary>
    ///     Gets a value indicating whether the stack trace contains special errors.
    /// </summary>
    private bool StackTraceContainsSpecialErrors => Exceptions.Any(e => e.GetType().ToString().Contains("MissingMethodException") || e.GetType().ToString().Contains("TypeLoadException"));

    /// <summary>
    ///     Formats the exception part of the email.
    /// </summary>
    /// <returns>The formatted exception part of the email.</returns>
    private string FormatExceptionPartOfEmail()
    {
        // Fetch the single/static instance of the VersionNumberProvider class.
        var versionNumberProvider = ProFit.Framework.Configuration.VersionNumberProvider.Instance;

        // Generate the main part of the email.
        var mainPartOfEmail = string.Format(CultureInfo.CurrentCulture, "{0}" + Environment.NewLine + Environment.NewLine + "{1}" + Environment.NewLine + Environment.NewLine + "{2}", UITranslator.GetString(ProFitStringKeys.ExceptionHelpTextMain), versionNumberProvider.GenerateSmallVersionNumberReport(), RecursiveGetExceptionEmailText(_exception));

        // Retrieve the possible reasons for an exception.
        var possibleReasons = UITranslator.GetString(ProFitStringKeys.ExceptionHelpTextExceptionReasonHeader) + Environment.NewLine + Environment.NewLine + UITranslator.GetString(ProFitStringKeys.ExceptionHelpTextReason1) + Environment.NewLine + Environment.NewLine + UITranslator.GetString(ProFitStringKeys.ExceptionHelpTextReason2) + Environment.NewLine + Environment.NewLine + UITranslator.GetString(ProFitStringKeys.ExceptionHelpTextReason3) + Environment.NewLine;

        // Combine the main part of the email with the possible reasons for an exception.
        string exceptionPartOfEmail = possibleReasons + Environment.NewLine + Environment.NewLine + Environment.NewLine + "- - - - - - - - - - DO NOT MODIFY ANYTHING BEYOND THIS POINT - - - - - - - - - -" + Environment.NewLine + Environment.NewLine + mainPartOfEmail;

        // Return the formatted exception part of the email.
        return exceptionPartOfEmail;
    }

    /// <summary>
    ///     Recursively converts the given Exception object along with its inner exceptions into a string representation.
    /// </summary>
    /// <param name="ex">The Exception object to convert.</param>
    /// <returns>A string representation of the exception and its inner exceptions.</returns>
    private string? RecursiveGetExceptionEmailText(Exception? ex)
    {
        string? emailText;

        if (ex == null)
        {
            emailText = string.Empty;
        }
        else
        {
            // Each exception adds a separator, message, type, source, stack trace and custom info,
            // then recurses on its inner exception; the null case ends the recursion.
            emailText = ("-------------------------------------------------------------" + Environment.NewLine) + ex.Message + Environment.NewLine + "  " + ex.GetType().ToString() + " -- " + ex.Source + Environment.NewLine + Environment.NewLine + ex.StackTrace + Environment.NewLine + Environment.NewLine + GetCustomExceptionInfoForEmail(ex) +
                        RecursiveGetExceptionEmailText(ex.InnerException);
        }

        return emailText;
    }

    /// <summary>
    ///     Gets the custom exception information for the email.
    /// </summary>
    /// <param name="ex">The exception.</param>
    /// <returns>The custom exception information.</returns>
    private string GetCustomExceptionInfoForEmail(Exception ex)
    {
        var exceptionInfo = UITranslator.GetString(ProFitStringKeys.ExceptionInfo) + Environment.NewLine;

        var customExceptionInfo = GetCustomExceptionInfo(ex);

        // Without any custom properties the whole block, including its header line, is omitted.
        if (customExceptionInfo != null && ((ICollection)customExceptionInfo).Count > 0)
        {
            var customExceptionInfoEnumerator = customExceptionInfo.GetEnumerator();
            while (customExceptionInfoEnumerator.MoveNext())
            {
                exceptionInfo += "  " + customExceptionInfoEnumerator.Key + ": ";

                if (customExceptionInfoEnumerator.Value != null)
                {
                    exceptionInfo += customExceptionInfoEnumerator.Value + Environment.NewLine;
                }
            }

            exceptionInfo += Environment.NewLine;

            return exceptionInfo;
        }

        // If there is no custom exception info, return an empty string
        return string.Empty;
    }

    /// <summary>
    ///     Gets the custom exception information.
    /// </summary>
    /// <param name="ex">The exception.</param>
    /// <returns>The custom exception information.</returns>
    private System.Collections.Hashtable GetCustomExceptionInfo(Exception ex)
    {
        object? fieldObject;
        var fieldTable = new System.Collections.Hashtable();

        // Get all of the additional properties on the exception
        var properties = ex.GetType().GetProperties();

        // Iterate each of the properties
        foreach (var propertyInfo in properties)
        {
            // Get the corresponding property on Exception
            Type? propertyInterface = typeof(Exception);
            // Looked up by name only, so a custom property that hides or shares a name with an
            // Exception property is skipped.
            var propertyInterfaceProperty = propertyInterface.GetProperty(propertyInfo.Name);

            // If the property on the exception isn't on Exception, then pick up the value (this guarantees we are only obtaining custom info from custom exceptions)
            if (null == propertyInterfaceProperty!)
            {
                // Calls each getter; a getter that throws or is an indexer makes this throw and
                // the exception escapes to the caller.
                fieldObject = propertyInfo.GetValue(ex, null);

                if (fieldObject == null)
                {
                    // Stored as text because Hashtable values shown later treat null as absent.
                    fieldTable.Add(propertyInfo.Name, "<null>");
                }
                else
                {
                    fieldTable.Add(propertyInfo.Name, fieldObject);
                }
            }
        }

        return fieldTable;
    }
}
