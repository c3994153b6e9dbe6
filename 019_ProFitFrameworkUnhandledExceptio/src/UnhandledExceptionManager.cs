namespace ProFit.Framework.UnhandledExceptions;

using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Windows.Threading;

using DataTracking;
using Framework.Components;
using log4net;

/// <summary>
/// This class is a singleton instance and must be Startup prior to using it
/// </summary>
public class UnhandledExceptionManager
{
    /// <summary>
    /// Routes crashes from the dispatcher and the AppDomain to logging, to the handler and to at
    /// most one dialog at a time.
    /// </summary>
    private static readonly ILog _log = LogManager.GetLogger(typeof (UnhandledExceptionManager));
    private static UnhandledExceptionManager _instance;

    private IBeginInvoke _beginInvoke;
    private IExceptionHandler _exceptionHandler;
    private bool _isShowingDialog;

    /// <summary>
    /// Returns the singleton instance of this object. You must call Startup in order to use this class properly.
    /// </summary>
    public static UnhandledExceptionManager Instance => _instance ??= new UnhandledExceptionManager();

    /// <summary>
    /// This is the Action delegate that is called when a WPF exception dialog needs to be shown.
    /// </summary>
    /// <devdoc>
    /// The advantage to using this instead of directly calling
    /// <see declaringType="ProFit.UnhandledExceptions" cref="ProFit.UnhandledExceptions.ViewModels.ExceptionWindowViewModel"/>
    /// is that there will be no assembly reference to the view model assembly (and its WPF framework reference)
    /// in this assembly. This will allow the main app (PatientBase-AppShell) to not have to reference assemblies which may
    /// be causing the exception (for example, the WPF framework may be in an unstable state when the exception is raised,
    /// and you could run into a recursive loop when loading the exception window).
    /// </devdoc>
    public static Action<Exception> ShowWpfExceptionDialog { get; set; }

    /// <summary>
    /// Reached only through Instance. Instance is not thread-safe, so two first calls at the same
    /// time could create two objects.
    /// </summary>
    private UnhandledExceptionManager()
    {
    }

    /// <summary>
    /// Subscribes to the dispatcher of the calling thread, so Startup must be called on the UI
    /// thread. Calling it twice subscribes twice.
    /// </summary>
    public void Startup(IExceptionHandler exceptionHandler, IBeginInvoke beginInvoke)
    {
        _exceptionHandler = exceptionHandler;
        _beginInvoke = beginInvoke;

        Dispatcher.CurrentDispatcher.UnhandledException += CurrentDispatcher_UnhandledException;
        AppDomain.CurrentDomain.UnhandledException += CurrentDomain_UnhandledException;
        AppDomain.CurrentDomain.ResourceResolve += CurrentDomain_ResourceResolve;
    }

    /// <summary>
    /// After Shutdown, an event that is still in flight finds _beginInvoke null and is only logged.
    /// </summary>
    public void Shutdown()
    {
        _exceptionHandler = null;
        _beginInvoke = null;

        Dispatcher.CurrentDispatcher.UnhandledException -= CurrentDispatcher_UnhandledException;
        AppDomain.CurrentDomain.UnhandledException -= CurrentDomain_UnhandledException;
        AppDomain.CurrentDomain.ResourceResolve -= CurrentDomain_ResourceResolve;
    }

    /// <summary>
    /// Throws if called before Startup or after Shutdown, because _beginInvoke and
    /// _exceptionHandler are null then.
    /// </summary>
    public void HandleUnhandledException(Exception e, [CallerMemberName] string callerName = null)
    {
        // If we are not on the tread on which we are supposed to execute...
        if (_beginInvoke.InvokeRequired)
        {
            // Re-posts itself to the right thread. The caller name is passed on explicitly so it
            // is not replaced by this method's name.
            _beginInvoke.BeginInvoke(delegate { HandleUnhandledException(e, callerName); });
            return;
        }

        // Winform UI sometimes throws a pen event exception in StylusDevice. We will not worry about that case at all.
        if (e.StackTrace != null)
        {
            if (e.StackTrace.Contains("System.Windows.Input.StylusDevice"))
            {
                return;
            }
        }

        // Log the exception to our log file(s) and/or the Windows Event Log
        LogException(e, true, callerName);

        // Display an exception window and show the exception's details
        // (unless we are already showing it for a different exception)
        if (_isShowingDialog)
        {
            _log.Info("Already showing dialog, so not displaying previous exception");
            return;
        }

        // If the exception handler has handled it and doesn't need a dialog...
        if (_exceptionHandler.TryHandleException(e))
        {
            return;
        }

        try
        {
            _isShowingDialog = true;
            // The flag is cleared in finally, so a dialog that throws does not block later
            // dialogs.
            ShowWpfExceptionDialog?.Invoke(e);
        }
        finally
        {
            _isShowingDialog = false;
        }
    }

    private void CurrentDispatcher_UnhandledException(object sender, DispatcherUnhandledExceptionEventArgs e)
    {
        if (_beginInvoke == null)
        {
            LogException(e.Exception, false);
            return;
        }

        if (_beginInvoke.InvokeRequired)
        {
            _beginInvoke.BeginInvoke(delegate { HandleUnhandledException(e.Exception, "CurrentDispatcher_UnhandledException"); });
        }
        else
        {
            HandleUnhandledException(e.Exception, "CurrentDispatcher_UnhandledException");
        }

        // Marking the event handled keeps WPF from ending the application, even when handling was
        // only queued.
        e.Handled = true;
    }

    /// <summary>
    /// This event cannot be marked handled, so the process may still end after the handling is
    /// queued.
    /// </summary>
    private void CurrentDomain_UnhandledException(object sender, UnhandledExceptionEventArgs e)
    {
        if (_beginInvoke == null)
        {
            LogException((Exception)e.ExceptionObject, false);
            return;
        }

        if (_beginInvoke.InvokeRequired)
        {
            _beginInvoke.BeginInvoke(delegate { HandleUnhandledException((Exception) e.ExceptionObject, "CurrentDomain_UnhandledException"); });
        }
        else
        {
            HandleUnhandledException((Exception) e.ExceptionObject, "CurrentDomain_UnhandledException");
        }
    }

    private Assembly CurrentDomain_ResourceResolve(object sender, ResolveEventArgs args)
    {
        _log.Info("Failed to resolve resource: " + args.Name);

        // Returning null means "not resolved". Satellite and theme resource lookups that often
        // miss are ignored without a report.
        if (args.Name.Contains(".g", StringComparison.InvariantCultureIgnoreCase))
        {
            return null;
        }

        if (args.Name.StartsWith("ColorProfiles", StringComparison.InvariantCultureIgnoreCase))
        {
            return null;
        }

        var name = args.Name.ToUpper(CultureInfo.InvariantCulture);

        if (name.StartsWith("PRESENTATIONFRAMEWORK.") && name.EndsWith("G.RESOURCES"))
        {
            return null;
        }

        if (name.EndsWith("G.RESOURCES"))
        {
            return null;
        }

        if (name.StartsWith("ZENROVIO.AUDIOGRAMMODULE.UI"))
        {
            return null;
        }

        if (name.EndsWith("ZH-HANT.RESOURCES") || name.EndsWith("ZH-HANS.RESOURCES"))
        {
            return null;
        }

        if (_beginInvoke == null)
        {
            return null;
        }

        // The report is queued rather than raised here, so the resolve callback itself never
        // throws.
        _beginInvoke.BeginInvoke(delegate
        {
            HandleUnhandledException(new Exception(string.Format(CultureInfo.InvariantCulture, "**** APPDOMAIN ResourceResolve **** Unable to resolve resource with name: {0}", args.Name)), "CurrentDomain_ResourceResolve");
        });

        return null;
    }

    public void LogException(Exception ex, bool shownToUser, [CallerMemberName] string callerName = null)
    {
        // Recorded for usage tracking before it is written to the log.
        TrackData.UnhandledExceptionOccurred(ex, shownToUser);
        _log.Fatal("==================================================================");
        _log.Fatal($"Source: {callerName}, Shown: {shownToUser}");
        _log.Fatal("UNEXPECTED EXCEPTION - UNEXPECTED EXCEPTION - UNEXPECTED EXCEPTION\r\n", ex);
    }
}
