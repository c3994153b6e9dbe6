namespace ProFit.Application.FittingViews
{
	// Used for deciding were menu items should appear, and for determining menu item command states.
	public enum MenuItemCommandContext
	{
		/// <summary>
		/// Each context may give one MenuItemCommand a different visibility or state.
		/// </summary>
		GraphContextMenu,
		UpperGraphsControl,

		// 042 Commands/Directors: names the commands and directors use (the graph control bar is the upper graphs' control)
		GraphControlBarMenu = UpperGraphsControl,
	}
}
