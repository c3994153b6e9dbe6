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
	}
}
