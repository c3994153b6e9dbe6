namespace ProFit.Resources.GlobalResources
{
    /// <summary>
    /// Useful static functions
    /// </summary>
    public static class WpfDesignerUtilities
    {
        /// <summary>
        /// Is this an application running in Expression Blend or Visual Studio
        /// When passing a DLL into a view model constructor this will use the DLL from the project that is loaded in Expression Blend.
        /// This, if new Test.xaml.cs() is called in a view model and then test.ShowDialog() is used Expression Blend would frezze
        /// due to overlapping UI threads.  We pass the view model into Test() instead and display
        /// a ! when ViewModel is design size so the UI designer can see when data is made available 
        /// context menus, and context menu implemted dialogs
        /// </summary>
        /// <returns></returns>
        public static bool IsInDesignMode()
        {
            // Always returns false, so design-time branches in callers never run.
            return false;
        }
    }
}
