/*
 * Code-behind for the application's outer view. It hosts a panel of main content inside a scroll
 * viewer and turns Ctrl+Z and Ctrl+Y into undo and redo requests raised through ShortcutInvoked.
 * Callers add or remove content elements, and each change resets the scroll viewer.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using ProFit.Application.GlobalViews.Navigation;
using Zenrovio.Shared.Controls.WPF;

namespace ProFit.Application.GlobalViews.TopLevelView
{
	public partial class TopLevelView : UserControl
	{
		public TopLevelView()
		{
			InitializeComponent();
			KeyDown += new KeyEventHandler(TopLevelView_KeyDown);
		}

		void TopLevelView_KeyDown(object sender, KeyEventArgs e)
		{
			// Modifiers must equal Control exactly, so Ctrl+Shift+Z is ignored; with no subscriber
			// nothing is tracked and the key press stays unhandled for other elements.
			if (e.Key == Key.Z && Keyboard.Modifiers == ModifierKeys.Control && ShortcutInvoked != null)
			{
				DataTracking.TrackData.ToolbarItemClicked("Shortcut - Undo (ctrl+Z)");
				ShortcutInvoked(InspireShortcut.Undo);
				// Marking the event handled stops the key press from routing further up the tree.
				e.Handled = true;
			}
			if (e.Key == Key.Y && Keyboard.Modifiers == ModifierKeys.Control && ShortcutInvoked != null)
			{
				DataTracking.TrackData.ToolbarItemClicked("Shortcut - Redo (ctrl+Y)");
				ShortcutInvoked(InspireShortcut.Redo);
				e.Handled = true;
			}
		}

		public void AddMainContent(FrameworkElement content)
		{
			// Index 0 puts new content ahead of any existing children in the panel's order.
			this.mainContentPanel.Children.Insert(0, content);
			this.ResetMainContentArea();
		}

		public void RemoveMainContent(FrameworkElement content)
		{
			this.mainContentPanel.Children.Remove(content);
			
			this.ResetMainContentArea();
		}

		public void EnableMainContent(bool enable)
		{
			this.mainContentPanel.IsEnabled = enable;
		}

		public void ResetMainContentArea()
		{
			this.scrollViewer.Reset();
		}

		protected override Size ArrangeOverride(Size arrangeBounds)
		{
			return base.ArrangeOverride(arrangeBounds);
		}

		public NavViewModel NavViewModel
		{
			get { return (NavViewModel)GetValue(NavViewModelProperty); }
			set { SetValue(NavViewModelProperty, value); }
		}

		public static readonly DependencyProperty NavViewModelProperty =
			DependencyProperty.Register("NavViewModel", typeof(NavViewModel), typeof(TopLevelView));

		public delegate void ShortcutHandler(InspireShortcut s);
		public event ShortcutHandler ShortcutInvoked;
	}
}
