/*
 * Runs a video chat window on its own STA thread with its own WPF dispatcher, kept apart from the
 * main application dispatcher. ShowVideoChatAsync reads the main window centre on the application
 * dispatcher, starts the chat thread and blocks until the view model reports whether it
 * initialized. After that, attach, detach, move and close requests are posted to the chat
 * dispatcher, while events for outside listeners are posted to the application dispatcher. A user
 * close is cancelled and becomes an end-session request unless CloseVideoChat set the confirmation
 * flag first. The Closed handler unsubscribes everything, clears the fields and shuts the chat
 * dispatcher down, which ends the thread.
 */
using System;
using System.ComponentModel;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Media;
using System.Windows.Threading;
using PRINOZO.Common.Extensions.System;
using PRINOZO.Common.Logging;
using ProFit.Application.GlobalViews.TopLevelView;
using ProFit.Application.GlobalViews.VideoChat;
using ProFit.Application.Main.Dialogs;
using ProFit.Framework.Components;
using ProFit.RemoteProgramming.Interfaces;
using ProFit.RemoteProgramming.Utils;

namespace ProFit.Application.Main.Cloud;

public class CloudRemoteSessionVideoChatManager
{
	private readonly ProFitView _inspireView;

	private readonly ICategorizedLogger _logger;

	/// <summary>
	/// Non-null while the dialog exists; assigned on the chat thread and cleared in the Closed
	/// handler, and IsVideoChatOpened and the verify methods test it.
	/// </summary>
	private VideoChatDialog _videoChatDialog;

	private VideoChatViewModel _videoChatViewModel;

	/// <summary>
	/// Set only by CloseVideoChat so that the Closing handler lets the close through; reset once
	/// the dialog has closed.
	/// </summary>
	private bool _isVideoChatClosingConfirmed;

	/// <summary>
	/// Lets SetVideoChatDialogStartupLocation schedule exactly one extra positioning pass per
	/// showing.
	/// </summary>
	private bool _isStartupLocationInitialized;

	/// <summary>
	/// Main window centre in device pixels, read on the application thread because WPF objects can
	/// only be used on the thread that created them.
	/// </summary>
	private Point _applicationWindowCenter;

	private ICloudRemoteSessionStatusProvider _remoteSessionStatusProvider;

	public bool IsVideoChatOpened => _videoChatDialog != null;

	public event EventHandler StartRemoteSessionRequested;

	public event EventHandler EndRemoteSessionRequested;

	public event EventHandler VideoChatInitialized;

	public event EventHandler VideoChatClosed;

	public CloudRemoteSessionVideoChatManager(ProFitView inspireView)
	{
		_inspireView = inspireView.ThrowIfNull("inspireView");
		_logger = PRINOZO.Common.Logging.Logger.Common().BindCategory(this);
	}

	public async Task<bool> ShowVideoChatAsync(ICloudRemoteSessionStatusProvider remoteSessionStatusProvider)
	{
		_remoteSessionStatusProvider = remoteSessionStatusProvider;
		bool initialized = false;
		// Throws InvalidOperationException when a dialog is already shown.
		VerifyVideoChatDialog((VideoChatDialog dialog) => dialog == null, "The video chat dialog is already shown.");
		_applicationWindowCenter = await ExecuteWithinApplicationContextAsync(GetApplicationWindowCenter).ConfigureAwait(continueOnCapturedContext: false);
		_isStartupLocationInitialized = false;
		// Signalled by the chat thread once the view model exists, whether or not it initialized,
		// so the wait below always ends unless construction throws.
		using (ManualResetEvent videoChatInitializedEvent = new ManualResetEvent(initialState: false))
		{
			Thread thread = new Thread(delegate ()
			{
				ExecuteWithExceptionLogging(delegate
				{
					VideoChatView videoChatView = new VideoChatView();
					// The delegate lets the view model query the blocking state afresh each time
					// instead of keeping a snapshot.
					_videoChatViewModel = new VideoChatViewModel(videoChatView, remoteSessionStatusProvider, () => IsEndActiveSessionBlocked);
					initialized = !_videoChatViewModel.HasInitializationError;
					// Released before the dialog is built, so the caller resumes while the code
					// below is still running.
					videoChatInitializedEvent.Set();
					if (initialized)
					{
						ProFitController.Instance.View.UIBlockingContextChanged += OnUIBlockingContextChanged;
						_videoChatViewModel.CallNowCommandExecuted += CallNowCommandExecutedEventHandler;
						_videoChatViewModel.EndSessionCommandExecuted += EndSessionCommandExecutedEventHandler;
						_videoChatDialog = new VideoChatDialog
						{
							Content = videoChatView,
							DataContext = _videoChatViewModel
						};
						_videoChatDialog.SourceInitialized += VideoChatDialogOnSourceInitialized;
						_videoChatDialog.Closing += VideoChatClosingEventHandler;
						_videoChatDialog.Closed += VideoChatClosedEventHandler;
						_videoChatDialog.ShowNonModal();
						_logger.Info("The video chat dialog is initialized.");
						// Runs this thread's message loop until the Closed handler calls
						// BeginInvokeShutdown; every ExecuteWithinVideoChatContext action runs
						// here.
						Dispatcher.Run();
					}
					else
					{
						// On failure no dialog or subscriptions are created, and the thread ends
						// once the delegate returns.
						_videoChatViewModel.Dispose();
						_videoChatViewModel = null;
					}
				});
			});
			// WPF windows need an STA thread; as a background thread it does not keep the process
			// alive.
			thread.SetApartmentState(ApartmentState.STA);
			thread.IsBackground = true;
			thread.Start();
			videoChatInitializedEvent.WaitOne();
		}
		return initialized;
	}

	/// <summary>
	/// Makes the End Session command re-check its CanExecute, which depends on
	/// IsEndActiveSessionBlocked.
	/// </summary>
	private void OnUIBlockingContextChanged(object sender, EventArgs e)
	{
		_videoChatViewModel?.EndSessionCommand?.FireCanExecuteChanged();
	}

	/// <summary>
	/// True only when the remote session is active and the main view is blocked for all action
	/// categories; an inactive session is never blocked.
	/// </summary>
	private bool IsEndActiveSessionBlocked
	{
		get
		{
			if (_remoteSessionStatusProvider.RemoteSessionStatus.IsActive())
			{
				return ProFitController.Instance.View.IsBlocked(UIActionCategory.All);
			}
			return false;
		}
	}

	/// <summary>
	/// Raised on the chat thread once the dialog has a window handle, which
	/// PresentationSource.FromVisual needs for DPI scaling.
	/// </summary>
	private void VideoChatDialogOnSourceInitialized(object sender, EventArgs e)
	{
		SetVideoChatDialogStartupLocation(_applicationWindowCenter);
		ExecuteWithinApplicationContext(delegate
		{
			this.VideoChatInitialized?.Invoke(this, EventArgs.Empty);
		});
	}

	public void AttachVideoChatToSession(ICloudVonageSession session)
	{
		VerifyVideoChatDialogNotNull();
		ExecuteWithinVideoChatContext(delegate
		{
			_videoChatViewModel.AttachSession(session);
		});
	}

	public void DetachVideoChatFromSession()
	{
		VerifyVideoChatDialogNotNull();
		ExecuteWithinVideoChatContext(delegate
		{
			_videoChatViewModel.DetachSession();
		});
	}

	/// <summary>
	/// Restores a minimized main window, measures it in device pixels on the application thread,
	/// then aligns the dialog's right edge with it on the chat thread.
	/// </summary>
	public async Task MoveVideoChatToUpperRightCornerAsync()
	{
		VerifyVideoChatDialogNotNull();
		(var windowPositionPixels, var windowWidthPixels) = await ExecuteWithinApplicationContextAsync(delegate
		{
			Window window = _inspireView.TopLevelWindow.Window;
			if (window.WindowState == WindowState.Minimized)
			{
				window.WindowState = WindowState.Normal;
			}
			Point windowPosition = window.PointToScreen(new Point(0.0, 0.0));
			PresentationSource presentationSource = PresentationSource.FromVisual(window);
			// M11 converts device-independent units to pixels; for example, 800 units at 150%
			// scaling gives 1200 pixels.
			double windowWidth = window.ActualWidth * presentationSource.CompositionTarget.TransformToDevice.M11;
			return (windowPosition, windowWidth);
		}).ConfigureAwait(continueOnCapturedContext: false);
		ExecuteWithinVideoChatContext(delegate
		{
			PresentationSource presentationSource = PresentationSource.FromVisual(_videoChatDialog);
			double dialogWidthPixels = _videoChatDialog.ActualWidth * presentationSource.CompositionTarget.TransformToDevice.M11;
			// Example at scale 1.5: window x 100 and width 1200, dialog width 300, gives x 1000
			// pixels, and Left becomes 1000/1.5 - 11 ≈ 655.7 units.
			Point point = new Point(windowPositionPixels.X + windowWidthPixels - dialogWidthPixels, windowPositionPixels.Y);
			_videoChatDialog.Left = point.X / presentationSource.CompositionTarget.TransformToDevice.M11 - 11.0;
			_videoChatDialog.Top = point.Y / presentationSource.CompositionTarget.TransformToDevice.M22 + 25.0;
			_videoChatDialog.Activate();
		}, DispatcherPriority.Background);
	}

	public void CloseVideoChat()
	{
		VerifyVideoChatDialogNotNull();
		// Set before the close is posted, so the Closing handler sees it and does not cancel.
		_isVideoChatClosingConfirmed = true;
		ExecuteWithinVideoChatContext(delegate
		{
			_videoChatDialog.Close();
		});
	}

	private void CallNowCommandExecutedEventHandler(object sender, EventArgs eventArgs)
	{
		ExecuteWithinApplicationContext(delegate
		{
			this.StartRemoteSessionRequested?.Invoke(this, EventArgs.Empty);
		});
	}

	private void EndSessionCommandExecutedEventHandler(object sender, EventArgs eventArgs)
	{
		ExecuteWithinApplicationContext(delegate
		{
			this.EndRemoteSessionRequested?.Invoke(this, EventArgs.Empty);
		});
	}

	/// <summary>
	/// Every close not started by CloseVideoChat is cancelled; it requests ending the session only
	/// when ending is not blocked.
	/// </summary>
	private void VideoChatClosingEventHandler(object sender, CancelEventArgs eventArgs)
	{
		if (!_isVideoChatClosingConfirmed)
		{
			if (!IsEndActiveSessionBlocked)
			{
				ExecuteWithinApplicationContext(delegate
				{
					this.EndRemoteSessionRequested?.Invoke(this, EventArgs.Empty);
				});
			}
			eventArgs.Cancel = true;
		}
	}

	/// <summary>
	/// Runs on the chat thread and undoes every subscription made in ShowVideoChatAsync, so the
	/// view model and dialog can be released.
	/// </summary>
	private void VideoChatClosedEventHandler(object sender, EventArgs eventArgs)
	{
		_videoChatViewModel.CallNowCommandExecuted -= CallNowCommandExecutedEventHandler;
		_videoChatViewModel.EndSessionCommandExecuted -= EndSessionCommandExecutedEventHandler;
		ProFitController.Instance.View.UIBlockingContextChanged -= OnUIBlockingContextChanged;
		_videoChatViewModel.Dispose();
		_videoChatViewModel = null;
		_videoChatDialog.SourceInitialized -= VideoChatDialogOnSourceInitialized;
		_videoChatDialog.Closing -= VideoChatClosingEventHandler;
		_videoChatDialog.Closed -= VideoChatClosedEventHandler;
		_videoChatDialog = null;
		_isVideoChatClosingConfirmed = false;
		ExecuteWithinApplicationContext(delegate
		{
			this.VideoChatClosed?.Invoke(this, EventArgs.Empty);
		});
		_logger.Info("The video chat dialog is closed.");
		// Shutting down at Background priority lets already queued chat work finish before
		// Dispatcher.Run returns and the thread exits.
		Dispatcher.CurrentDispatcher.BeginInvokeShutdown(DispatcherPriority.Background);
	}

	/// <summary>
	/// Example: origin (0,0) and size 1000×600 units at 125% scaling gives 1250×750 pixels and a
	/// centre of (625,375).
	/// </summary>
	private Point GetApplicationWindowCenter()
	{
		TopLevelView topLevelView = _inspireView.TopLevelView;
		Point windowOrigin = topLevelView.PointToScreen(new Point(0.0, 0.0));
		PresentationSource presentationSource = PresentationSource.FromVisual(topLevelView);
		Size size = new Size(topLevelView.ActualWidth * presentationSource.CompositionTarget.TransformToDevice.M11, topLevelView.ActualHeight * presentationSource.CompositionTarget.TransformToDevice.M22);
		return new Point(windowOrigin.X + size.Width / 2.0, windowOrigin.Y + size.Height / 2.0);
	}

	/// <summary>
	/// Centres the dialog on the given pixel point; the first call queues one repeat at Background
	/// priority, so it is re-centred after pending layout may have changed its size.
	/// </summary>
	private void SetVideoChatDialogStartupLocation(Point applicationWindowCenterPixels)
	{
		ExecuteWithinVideoChatContext(delegate
		{
			PresentationSource presentationSource = PresentationSource.FromVisual(_videoChatDialog);
			double dialogWidthPixels = _videoChatDialog.ActualWidth * presentationSource.CompositionTarget.TransformToDevice.M11;
			double dialogHeightPixels = _videoChatDialog.ActualHeight * presentationSource.CompositionTarget.TransformToDevice.M22;
			Size size = new Size(dialogWidthPixels, dialogHeightPixels);
			_videoChatDialog.Left = (applicationWindowCenterPixels.X - size.Width / 2.0) / presentationSource.CompositionTarget.TransformToDevice.M11;
			_videoChatDialog.Top = (applicationWindowCenterPixels.Y - size.Height / 2.0) / presentationSource.CompositionTarget.TransformToDevice.M22;
			if (!_isStartupLocationInitialized)
			{
				_isStartupLocationInitialized = true;
				ExecuteWithinVideoChatContext(delegate
				{
					SetVideoChatDialogStartupLocation(applicationWindowCenterPixels);
				}, DispatcherPriority.Background);
			}
		});
	}

	/// <summary>
	/// Fire-and-forget: the caller continues at once, and exceptions from the action do not reach
	/// it.
	/// </summary>
	private static void ExecuteWithinApplicationContext(Action action)
	{
		System.Windows.Application.Current.Dispatcher.BeginInvoke(action);
	}

	private static async Task<T> ExecuteWithinApplicationContextAsync<T>(Func<T> action)
	{
		return await System.Windows.Application.Current.Dispatcher.InvokeAsync(action);
	}

	/// <summary>
	/// Does nothing when no dialog exists, so calls made after close are dropped without error.
	/// </summary>
	private void ExecuteWithinVideoChatContext(Action action)
	{
		_videoChatDialog?.Dispatcher.BeginInvoke(action);
	}

	private void ExecuteWithinVideoChatContext(Action action, DispatcherPriority dispatcherPriority)
	{
		_videoChatDialog?.Dispatcher.BeginInvoke(action, dispatcherPriority);
	}

	private void VerifyVideoChatDialogNotNull()
	{
		VerifyVideoChatDialog((VideoChatDialog dialog) => dialog != null, "The video chat dialog is not currently shown.");
	}

	private void VerifyVideoChatDialog(Func<VideoChatDialog, bool> predicate, string message)
	{
		if (!predicate(_videoChatDialog))
		{
			throw new InvalidOperationException(message);
		}
	}

	/// <summary>
	/// Logs the exception, then rethrows it with its original stack.
	/// </summary>
	private void ExecuteWithExceptionLogging(Action action)
	{
		try
		{
			action();
		}
		catch (Exception ex)
		{
			_logger.Error(ex.Message, ex);
			throw;
		}
	}
}
