using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Forms;
using System.Windows.Input;
using System.Windows.Media;
using ProFit.Application.Main;
using Zenrovio.Shared.Controls.WPF;
using ProFit.Framework.Configuration;
using static PRINOZO.Common.Extensions.System.ObjectExtensions;

namespace ProFit.Host.Common
{
	/// <summary>
	/// Wraps the main application window: restores and saves its placement, binds help and coordinates the shutdown sequence.
	/// </summary>
	internal class TopLevelWindow : ITopLevelWindow
	{
		private readonly ProFitBootstrapper _bootstrapper;

		private bool _canClose;

		public CustomWindow Window { get; private set; }

		/// <summary>
		/// Returns the main window when it is active, else the first active owned CustomWindow;
		/// returns null when neither is active.
		/// </summary>
		public CustomWindow ActiveWindow
		{
			get
			{
				if (!Window.IsActive)
				{
					return Window.OwnedWindows.OfType<CustomWindow>().FirstOrDefault(x => x.IsActive);
				}

				return Window;
			}
		}

		public TopLevelWindow(ProFitBootstrapper bootstrapper, CustomWindow window)
		{
			_bootstrapper = bootstrapper;
			Window = window;

			// Bind the Application.Help command to our window so it will work in a manner similar to other wizard programs.
			Window.CommandBindings.Add(new CommandBinding(ApplicationCommands.Help, HelpExecutedRoutedEventHandler));

			Window.Closing += Window_Closing;
			Window.Closed += Window_Closed;
			Window.SourceInitialized += Window_SourceInitialized;
		}

		/// <summary>
		/// Placement is applied once the native handle exists, before the window is first shown, so
		/// it opens at the saved spot.
		/// </summary>
		private void Window_SourceInitialized(object sender, EventArgs e)
		{
			WindowPlacement.SetPlacement(Handle, MachineConfigurationData.Instance.WindowPlacement);
		}

		/// <summary>
		/// The first close request is always cancelled; the shutdown check runs asynchronously and,
		/// on success, issues a second Close that passes because _canClose is then true.
		/// </summary>
		private async void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
		{
			if (!_canClose)
			{
				e.Cancel = true;
				// A blocked close action leaves the window open with no prompt.
				if (ProFitController.Instance.View.IsBlocked(Framework.Components.UIActionCategory.CloseApplication))
				{
					return;
				}

				if (!await ProFitController.Instance.TryShutDownAsync())
				{
					return;
				}

				// If the user is able to shut down, it's safe to save the window placement
				// now that we are confident we will actually close shortly.
				MachineConfigurationData.Instance.WindowPlacement = WindowPlacement.GetPlacement(Handle);

				// Disposing the Inspire controller saves the user's membership info.
				_bootstrapper.DisposeInspireController();

				// Allow us to close now.
				_canClose = true;

				// Throw a new Close request in the queue.
				await Task.Yield();

				// This second Close re-enters Window_Closing with _canClose set, so the cancel
				// branch is skipped.
				Window.Close();
			}
		}

		/// <summary>
		/// Runs only after a close that was not cancelled, so the bootstrapper shuts down exactly
		/// once per real close.
		/// </summary>
		private void Window_Closed(object sender, EventArgs e)
		{
			_bootstrapper.FireClosedEvent();
			_bootstrapper.ShutdownApplication();
		}

		/// <summary>
		/// Open the help file when the user presses F1.
		/// </summary>
		private void HelpExecutedRoutedEventHandler(object sender, ExecutedRoutedEventArgs e)
		{
			ProFitController.Instance.View.DoDisplayHelp();
		}

		/// <summary>
		/// Returns zero until the native window has been created.
		/// </summary>
		public IntPtr Handle
		{
			get
			{
				return new System.Windows.Interop.WindowInteropHelper(Window).Handle;
			}
		}

		public System.Windows.Threading.Dispatcher Dispatcher
		{
			get
			{
				return Window.Dispatcher;
			}
		}

		public void SetAsParentOfVisual(Visual topLevelView)
		{
			Window.Content = topLevelView;
		}

		/// <summary>
		/// Always reports success; ownership is simply assigned to the main window.
		/// </summary>
		public bool SetAsOwner(TopMostDialog dialog)
		{
			SetAsOwnerOfWindow(dialog);
			return true;
		}

		public void SetAsOwnerOfWindow(Window windowToBeOwned)
		{
			windowToBeOwned.Owner = Window;
		}

		/// <summary>
		/// A hidden window is not closed here.
		/// </summary>
		public void ShutDown()
		{
			if (Window.Visibility == Visibility.Visible)
			{
				Window.Close();
			}
		}

		public void ActivateTopWindow()
		{
			Window.Activate();
		}

		public void FocusOnTopMostWindow()
		{
			Window.Focus();
		}

		public IEnumerable<Window> GetOwnedWindows()
		{
			return Window.OwnedWindows.Cast<Window>();
		}

		public void Show()
		{
			Window.Show();
		}

		public void Hide()
		{
			Window.Hide();
		}

		public bool IsTopLevelWindow
		{
			get
			{
				return true;
			}
		}
	}
}
